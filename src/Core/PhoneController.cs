using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

namespace LSNetwork.Core
{
    /// <summary>
    /// Spawns a phone prop attached to the player's hand and plays the hold-and-read
    /// animation while the hack UI is open. Disables player combat and weapon controls.
    /// </summary>
    public sealed class PhoneController
    {
        private const string PhoneModel = "prop_npc_phone_02";
        private const string FallbackPhoneModel = "prop_phone_ing";
        private const string AnimDict = "cellphone@";
        private const string AnimClip = "cellphone_text_read_base";
        /// <summary>
        /// Weapon hash for unarmed, used to empty the hand holding the phone.
        /// </summary>
        private const uint UnarmedWeaponHash = 2725352035u;

        private Prop _phoneProp;
        private Ped _ped;
        private bool _out;

        private Vector3 _offset;
        private Vector3 _rotation;

        public bool IsOut { get { return _out; } }

        public void Show()
        {
            // Repeated Show calls do nothing, so a second Open cannot spawn a second phone prop.
            if (_out) return;

            var cfg = Config.ModConfig.Instance;
            // Offset and rotation are read from config only on Show, so config changes take effect
            // the next time the phone is brought out.
            _offset = new Vector3(cfg.PhoneOffsetX, cfg.PhoneOffsetY, cfg.PhoneOffsetZ);
            _rotation = new Vector3(cfg.PhoneRotX, cfg.PhoneRotY, cfg.PhoneRotZ);

            _ped = Game.Player.Character;
            SpawnAndAttach(_ped);
            PlayHoldAnim(_ped);

            _out = true;
        }

        public void Hide()
        {
            if (!_out) return;

            if (_ped != null && _ped.Exists())
                Function.Call(Hash.STOP_ANIM_TASK, _ped, AnimDict, AnimClip, -4.0f);

            if (_phoneProp != null && _phoneProp.Exists())
            {
                _phoneProp.Detach();
                // Detach before Delete so the prop is released from the hand bone before removal.
                _phoneProp.Delete();
            }

            _phoneProp = null;
            _ped = null;
            _out = false;
        }

        /// <summary>
        /// Must be called every tick to keep the player glued to the phone while active.
        /// </summary>
        public void ApplyMovementLock()
        {
            if (!_out) return;

            // Re-attach and re-animate first, so control blocking below applies to whichever ped
            // is currently the player.
            EnsureAttachedToCurrentPed();
            EnsureAnimPlaying();

            // Block game-wide control actions for the duration of the hack UI.
            Game.DisableControlThisFrame(GTA.Control.Attack);
            Game.DisableControlThisFrame(GTA.Control.Attack2);
            Game.DisableControlThisFrame(GTA.Control.Aim);
            Game.DisableControlThisFrame(GTA.Control.Enter);
            Game.DisableControlThisFrame(GTA.Control.SelectWeapon);
            Game.DisableControlThisFrame(GTA.Control.WeaponWheelNext);
            Game.DisableControlThisFrame(GTA.Control.WeaponWheelPrev);
            Game.DisableControlThisFrame(GTA.Control.Phone);
        }

        /// <summary>
        /// Restarts the hold animation if it has stopped playing, so the player
        /// still looks like they're reading.
        /// </summary>
        private void EnsureAnimPlaying()
        {
            if (_ped == null || !_ped.Exists()) return;

            // Flag 3 is passed through as given; a false result restarts the animation every tick
            // until it plays again.
            bool playing = Function.Call<bool>(Hash.IS_ENTITY_PLAYING_ANIM,
                _ped, AnimDict, AnimClip, 3);
            if (!playing) PlayHoldAnim(_ped);
        }

        /// <summary>
        /// World-space position of the phone prop. Falls back to a right-hand
        /// finger bone of the player if no prop is spawned.
        /// </summary>
        public Vector3 GetEmitterPosition()
        {
            if (_phoneProp != null && _phoneProp.Exists()) return _phoneProp.Position;
            // Assumes the player ped exists; with no prop spawned this reads a bone position
            // directly.
            return Game.Player.Character.Bones[Bone.SkelRightFinger20].Position;
        }

        /// <summary>
        /// If the player swapped characters mid-hack (Franklin -> Michael etc.),
        /// re-attach the phone to the new ped so it doesn't break.
        /// </summary>
        private void EnsureAttachedToCurrentPed()
        {
            Ped currentPed = Game.Player.Character;
            // Reference comparison catches a character switch, including the surrogate swap, and
            // moves the phone to the new ped.
            if (currentPed != _ped)
            {
                if (_ped != null && _ped.Exists())
                    Function.Call(Hash.STOP_ANIM_TASK, _ped, AnimDict, AnimClip, -4.0f);
                if (_phoneProp != null && _phoneProp.Exists())
                    _phoneProp.Detach();

                _ped = currentPed;
                AttachToPed(_ped);
                PlayHoldAnim(_ped);
            }
            else if (_phoneProp != null && _phoneProp.Exists() && !_phoneProp.IsAttached())
            {
                AttachToPed(_ped);
            }
        }

        // ===== internals =====

        private void SpawnAndAttach(Ped ped)
        {
            Model model = new Model(PhoneModel);
            // Falls back to the second model when the first is not in the game data or fails to
            // load within 500 ms.
            if (!model.IsInCdImage || !model.Request(500))
                model = new Model(FallbackPhoneModel);

            if (model.IsInCdImage) model.Request(500);

            // If neither model loads no prop is created; the rest of the class treats a null prop
            // as no phone.
            if (model.IsLoaded)
            {
                _phoneProp = World.CreateProp(model, ped.Position, false, false);
                AttachToPed(ped);
            }
            // Released after creation, since the spawned prop keeps its own reference to the
            // model.
            model.MarkAsNoLongerNeeded();
        }

        private void AttachToPed(Ped ped)
        {
            if (_phoneProp == null || !_phoneProp.Exists()) return;

            PedBone hand = ped.Bones[Bone.SkelRightFinger20];
            // Explicit invalid-bone guard - if this ever fails silently the phone
            // stays floating wherever SpawnAndAttach dropped it and looks broken.
            if (!hand.IsValid)
            {
                Notification.Show("~r~[LSNET]~w~ hand bone lookup failed, phone not attached.");
                return;
            }

            _phoneProp.AttachTo(hand, _offset, _rotation);
        }

        private void PlayHoldAnim(Ped ped)
        {
            RequestAnimDict();
            // Looping, upper-body-only animation (flags 65585) so walking still works.
            Function.Call(Hash.TASK_PLAY_ANIM, ped, AnimDict, AnimClip,
                8.0f, -8.0f, -1, 65585, 0.0f, false, false, false);

            // Put away any weapon so the hand is free for the phone.
            Function.Call(Hash.SET_CURRENT_PED_WEAPON, ped, UnarmedWeaponHash, true);
        }

        private static void RequestAnimDict()
        {
            // Polls up to 50 times with 10 ms waits, so the dictionary wait is capped at roughly
            // 500 ms; the animation is started even if loading did not finish.
            if (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, AnimDict))
            {
                Function.Call(Hash.REQUEST_ANIM_DICT, AnimDict);
                for (int i = 0; i < 50 && !Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, AnimDict); i++)
                    Script.Wait(10);
            }
        }
    }
}

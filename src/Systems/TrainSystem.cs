/*
 * Builds the hack menu for train targets. It casts the target's entity to a Vehicle, and each item
 * checks Exists when it is selected, because the train may be gone by the time the player picks an
 * action. Each speed item sets both the cruise speed and the current speed to the same value.
 * Track Train marks the train on the map with a flashing yellow blip.
 */
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    public sealed class TrainSystem : IHackableSystem
    {
        public TargetType HandlesType { get { return TargetType.Train; } }
        public string MenuTitle { get { return "TRAIN SYSTEM"; } }

        public CustomMenu BuildMenu(Target target, HackSession session)
        {
            // The cast throws InvalidCastException if the entity is not a Vehicle.
            Vehicle train = (Vehicle)target.Entity;
            CustomMenu menu = new CustomMenu { Title = MenuTitle };

            menu.Items.Add(new MenuItem("Stop Train", delegate
            {
                if (!train.Exists()) return;
                // Both the cruise speed and the immediate speed are set, so the change applies at
                // once and also holds afterwards.
                Function.Call(Hash.SET_TRAIN_CRUISE_SPEED, train, 0f);
                Function.Call(Hash.SET_TRAIN_SPEED, train, 0f);
                session.Notify("Train ~r~stopped~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Turbo Train", delegate
            {
                if (!train.Exists()) return;
                // Turbo sets 60. Super Turbo below sets 120, which is twice as fast.
                Function.Call(Hash.SET_TRAIN_CRUISE_SPEED, train, 60f);
                Function.Call(Hash.SET_TRAIN_SPEED, train, 60f);
                session.Notify("Train speed set to ~r~TURBO~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Super Turbo Train", delegate
            {
                if (!train.Exists()) return;
                Function.Call(Hash.SET_TRAIN_CRUISE_SPEED, train, 120f);
                Function.Call(Hash.SET_TRAIN_SPEED, train, 120f);
                session.Notify("Train speed set to ~r~SUPER TURBO~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Reverse Train", delegate
            {
                if (!train.Exists()) return;
                // A negative speed runs the train backwards along its track at 20.
                Function.Call(Hash.SET_TRAIN_CRUISE_SPEED, train, -20f);
                Function.Call(Hash.SET_TRAIN_SPEED, train, -20f);
                session.Notify("Train direction ~b~reversed~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Track Train", delegate
            {
                if (!train.Exists()) return;
                // A second selection restyles the blip already on the train instead of adding another.
                Blip blip = train.AttachedBlip ?? train.AddBlip();
                blip.Sprite = BlipSprite.Standard;
                blip.Color = BlipColor.Yellow;
                blip.IsFlashing = true;
                // The blip is labelled with the target's display name.
                blip.Name = target.DisplayName;
                session.Notify("Train ~y~tracked~w~ - check the map.");
            }, null));

            menu.Items.Add(new MenuItem("Emergency Brake", delegate
            {
                if (!train.Exists()) return;
                Function.Call(Hash.SET_TRAIN_CRUISE_SPEED, train, 0f);
                Function.Call(Hash.SET_TRAIN_SPEED, train, 0f);
                // Apart from the message, this only differs from Stop Train by clearing
                // IsInvincible.
                train.IsInvincible = false;
                session.Notify("~r~EMERGENCY BRAKE~w~ engaged.");
            }, null));

            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan, null));
            return menu;
        }
    }
}

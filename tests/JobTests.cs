using System.Linq;
using GTA;
using Xunit;

namespace LSNetwork.Tests
{
    /// <summary>One short test for each job, through LSNetworkMain as the script host drives it.</summary>
    public class JobTests
    {
        [Fact]
        public void ToggleKeyOpensThePhoneBootsAndClosesAgain()
        {
            var rig = new Rig();
            rig.Press(Rig.Config.ToggleKey);

            Prop phone = World.GetNearbyProps(rig.Player.Position, 2f).Single();
            Assert.Same(rig.Player, phone.AttachedBone.Owner);
            Assert.Equal(Bone.SkelRightFinger20, phone.AttachedBone.Bone);

            rig.Frames(2f);
            var boot = rig.Drawn.Where(t => t.EndsWith("...") || t == "ACCESS GRANTED").Distinct();
            Assert.Equal(new[] { "CONNECTING...", "AUTHENTICATING...", "ACCESS GRANTED" }, boot);
            Assert.Contains("NO SIGNAL IN RANGE  -  [ENTER] CHAOS EVENTS", rig.Screen);

            rig.Press(Rig.Config.ToggleKey);
            Assert.False(phone.Exists());
            Assert.Empty(rig.Screen);
        }
    }
}

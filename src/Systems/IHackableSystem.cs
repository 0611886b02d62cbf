using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    /// <summary>
    /// A hack app. Each registered app decides which target type triggers it
    /// (via TargetDetector classification) and offers a menu of system actions.
    /// </summary>
    public interface IHackableSystem
    {
        /// <summary>
        /// The target type that opens this app, matched against the type set by TargetDetector
        /// classification.
        /// </summary>
        TargetType HandlesType { get; }
        string MenuTitle { get; }
        /// <summary>
        /// Builds a fresh menu for the chosen target within the given session.
        /// </summary>
        CustomMenu BuildMenu(Target target, HackSession session);
    }
}

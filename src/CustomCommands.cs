/*
 * Declares the routed commands of ConditionsControl's action and statement lists as static
 * RoutedUICommand instances owned by CustomCommands. WPF matches a routed command by instance, so
 * command bindings and the controls that raise these commands must refer to these same objects.
 * The first argument is the display text and the second is the command's name.
 */
using System.Windows.Input;

namespace BrinoRix
{
    /// <summary>
    /// The commands of ConditionsControl's action and statement lists.
    /// </summary>
    public static class CustomCommands
    {
        public static readonly RoutedUICommand DeleteCondition = new RoutedUICommand("Delete Statement", nameof(DeleteCondition), typeof(CustomCommands));
        public static readonly RoutedUICommand DeleteAction = new RoutedUICommand("Delete Action", nameof(DeleteAction), typeof(CustomCommands));
        public static readonly RoutedUICommand AddAction = new RoutedUICommand("Add Action", nameof(AddAction), typeof(CustomCommands));
        public static readonly RoutedUICommand AddCondition = new RoutedUICommand("Add Statement", nameof(AddCondition), typeof(CustomCommands));
        public static readonly RoutedUICommand Enter = new RoutedUICommand("Enter", nameof(Enter), typeof(CustomCommands));
        public static readonly RoutedUICommand ApplyActionToAllSteps = new RoutedUICommand("Apply Action to All Steps", nameof(ApplyActionToAllSteps), typeof(CustomCommands));
        /// <summary>
        /// This command has the same text as ApplyActionToAllSteps, and
        /// ApplyParentActionToAllSimilarSteps has the same text as ApplyActionToAllSimilarSteps, so
        /// each pair shows one label and handlers tell its two commands apart only by which object
        /// was raised.
        /// </summary>
        public static readonly RoutedUICommand ApplyParentActionToAllSteps = new RoutedUICommand("Apply Action to All Steps", nameof(ApplyParentActionToAllSteps), typeof(CustomCommands));
        public static readonly RoutedUICommand ApplyActionToAllSimilarSteps = new RoutedUICommand("Apply Action to All Similar Steps", nameof(ApplyActionToAllSimilarSteps), typeof(CustomCommands));
        public static readonly RoutedUICommand ApplyParentActionToAllSimilarSteps = new RoutedUICommand("Apply Action to All Similar Steps", nameof(ApplyParentActionToAllSimilarSteps), typeof(CustomCommands));
    }
}

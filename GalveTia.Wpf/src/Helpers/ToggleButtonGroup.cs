using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GalveTia.Wpf.Helpers
{
    /// <summary>
    /// Toggle buttons of which one at a time is checked: checking one unchecks the others.
    /// </summary>
    public class ToggleButtonGroup
    {
        private readonly List<ToggleButton> _buttons;

        private ToggleButtonGroup(IEnumerable<ToggleButton> buttons)
        {
            _buttons = buttons.ToList();
            foreach (var button in _buttons)
            {
                button.Checked += OnChecked;
            }
        }

        /// <summary>
        /// Groups the toggle buttons among the panel's children; other children are left alone.
        /// </summary>
        public static ToggleButtonGroup CreateGroup(Panel panel)
        {
            return new ToggleButtonGroup(panel.Children.OfType<ToggleButton>());
        }

        /// <summary>
        /// Takes a button out of the group, so it toggles on its own again.
        /// </summary>
        public void Remove(ToggleButton button)
        {
            button.Checked -= OnChecked;
            _buttons.Remove(button);
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (var button in _buttons.Where(b => b != sender))
            {
                button.IsChecked = false;
            }
        }
    }
}

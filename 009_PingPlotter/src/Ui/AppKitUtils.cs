/*
 * Shared AppKit helpers. Extension methods place, size, enable and label any IControlHost through
 * the control it returns. A button base reapplies a stored text color whenever its title changes.
 * A registry keeps radio buttons of one group mutually exclusive by hooking each button's
 * SelectionChanged delegate.
 */
using LiteHtmlSharp;
using System.Collections.Generic;
using static AppKit.NSStringAttributeKey;

namespace Ui
{
    public static class ViewExtensions
    {
        public static void SetOrigin(this IControlHost host, double x, double y) => host.GetControl().SetFrameOrigin(new CoreGraphics.CGPoint(x, y));
        /// <summary>
        /// The width and height setters keep the other dimension from the current frame.
        /// </summary>
        public static void SetWidth(this IControlHost host, double width) => host.GetControl().SetFrameSize(new CoreGraphics.CGSize(width, host.GetControl().Frame.Height));
        public static void SetHeight(this IControlHost host, double height) => host.GetControl().SetFrameSize(new CoreGraphics.CGSize(host.GetControl().Frame.Width, height));
        public static void SetSize(this IControlHost host, double width, double height) => host.GetControl().SetFrameSize(new CoreGraphics.CGSize(width, height));
        public static void SetEnabled(this IControlHost host, bool enabled) => host.GetControl().Enabled = enabled;
        public static void SetToolTip(this IControlHost host, string toolTip) => host.GetControl().ToolTip = toolTip ?? string.Empty;
    }

    public abstract class AttributedButtonBase : AppKit.NSButton
    {
        private web_color textColor;

        [System.Reflection.ObfuscationAttribute(Exclude = true)]
        public new string Title
        {
            set
            {
                // Null becomes empty. The plain title is set first because ApplyTextColor rebuilds
                // the attributed title from it.
                base.Title = value ?? string.Empty;
                ApplyTextColor();
            }

            get { return base.Title; }
        }

        public void SetTextColor(web_color color)
        {
            this.textColor = color;
            ApplyTextColor();
        }

        private void ApplyTextColor()
        {
            var color = AppKit.NSColor.FromRgba(textColor.red, textColor.green, textColor.blue, textColor.alpha);
            // Copies the current attributed title and colors its whole length, so its other
            // attributes are kept.
            var title = new Foundation.NSMutableAttributedString(AttributedTitle);
            var range = new Foundation.NSRange(0, title.Length);
            title.AddAttribute(ForegroundColor, color, range);
            AttributedTitle = title;
        }
    }

    public class RadioGroupRegistry
    {
        private Dictionary<string, List<Menus.RadioButton>> groups = new Dictionary<string, List<Menus.RadioButton>>();

        public void Register(Menus.RadioButton button)
        {
            // Group names are lower-cased, so "Mode" and "mode" share one list.
            if (!groups.TryGetValue(button.GroupName().ToLowerInvariant(), out var group))
            {
                group = new List<Menus.RadioButton>();
                groups.Add(button.GroupName().ToLowerInvariant(), group);
            }

            group.Add(button);
            button.SelectionChanged = new ContextHandler<Menus.RadioButton>(OnSelectionChanged);
        }

        private void OnSelectionChanged(Menus.RadioButton button)
        {
            var group = groups[button.GroupName().ToLowerInvariant()];
            var changed = new List<Menus.RadioButton>();

            foreach (var other in group)
            {
                if (other == button || !other.IsChecked())
                {
                    continue;
                }

                // Detached while unchecking so A's own change cannot re-enter this method, which
                // would find B checked and uncheck it. Trace: A is checked and the user picks B,
                // so A is unchecked and changed becomes [A, B].
                other.SelectionChanged = null;
                other.SetChecked(false);
                other.SelectionChanged = new ContextHandler<Menus.RadioButton>(OnSelectionChanged);
                changed.Add(other);
            }

            changed.Add(button);

            // Raised after the loop so every subscriber sees the group's final state.
            foreach (var item in changed)
            {
                item.RaiseSelected();
            }
        }
    }
}

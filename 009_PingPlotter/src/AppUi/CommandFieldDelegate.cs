/*
 * Text field delegate that intercepts one editing command, matched by selector name, and performs
 * a different selector on the text view instead. It returns true so the field skips its own
 * handling of that command.
 */
using App.Platform;
using AppKit;
using ObjCRuntime;

namespace AppUi
{
    public class CommandFieldDelegate : NSTextFieldDelegate
    {
        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            if(commandSelector.Name == StringTable.aX())
            {
                textView.PerformSelector(new Selector(StringTable.GetString426()), this);

                return true;
            }

            return false;
        }
    }
}

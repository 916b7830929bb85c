/*
 * Class attribute that declares a keyboard shortcut by enum names, such as key "S" with modifier
 * "Control", parsed into WPF Key and ModifierKeys values.
 */
using System;
using System.Windows.Input;

namespace OStudioFramework
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OStudioShortCutAttribute : Attribute
    {
        public OStudioShortCutAttribute(string key, params string[] modifiers)
        {
            // IsDefined matches names case-sensitively, so the names must be spelled exactly as
            // the enum members even though Parse ignores case. An unknown name throws
            // NotSupportedException.
            if (Enum.IsDefined(typeof(Key), key))
                Key = (Key)Enum.Parse(typeof(Key), key, true);
            else
                throw new NotSupportedException();
            // The modifiers are OR-ed together starting from None, so passing no modifiers means a
            // bare key.
            foreach (string modifier in modifiers)
            {
                if (Enum.IsDefined(typeof(ModifierKeys), modifier))
                    ModifierKeys = ModifierKeys | (ModifierKeys)Enum.Parse(typeof(ModifierKeys), modifier, true);
                else
                    throw new NotSupportedException();
            }
        }

        public Key Key { get; private set; }
        public ModifierKeys ModifierKeys { get; private set; }
    }
}

/*
 * Two empty typed collections, one holding mouse button states and one holding keyboard keys,
 * which the input component clears and refills each update.
 */
using Microsoft.Xna.Framework.Input;




namespace XNAEngine
{
    /// <summary>
    /// Typed collection of ButtonState.
    /// </summary>
    public class ButtonList : System.Collections.ObjectModel.Collection<ButtonState>
    {
        public ButtonList() { }
    }
    public class KeyList : System.Collections.ObjectModel.Collection<Keys>
    {
        public KeyList() { }
    }
}

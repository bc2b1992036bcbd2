/*
 * Test helpers that drive a control's input by invoking its protected On handlers through
 * reflection, and that read private members of forms and controls. Every Raise pumps the message
 * queue afterwards, so Click, Drag and Key leave the control in the state it reaches after each
 * event.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ZaltaNix.Tests
{
    /// <summary>
    /// Calls a control's protected On... handlers as WinForms would, then lets the form process its messages.
    /// </summary>
    internal static class ControlInput
    {
        public static void Raise(Control control, string handler, EventArgs args)
        {
            // Searches public and non-public instance methods, including inherited protected ones,
            // for the first method with that name taking a single parameter that accepts args.
            // First throws if no method matches.
            MethodInfo method = control.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == handler && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(args));
            method.Invoke(control, new object[] { args });
            Application.DoEvents();
        }

        public static void Click(Control control, int x, int y)
        {
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public static void Drag(Control control, int fromX, int fromY, int toX, int toY)
        {
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, fromX, fromY, 0));
            // A single move, with a click count of 0, goes straight from the start point to the
            // end point.
            Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0));
            Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
        }

        public static void Key(Control control, Keys key)
        {
            Raise(control, "OnKeyDown", new KeyEventArgs(key));
            Raise(control, "OnKeyUp", new KeyEventArgs(key));
        }

        public static T Private<T>(object target, string name)
        {
            Type type = target.GetType();
            // Only members declared on the runtime type itself are found; a private member of a
            // base class is not.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            PropertyInfo property = type.GetProperty(name, flags);
            return (T)(property != null ? property.GetValue(target) : type.GetField(name, flags).GetValue(target));
        }
    }
}

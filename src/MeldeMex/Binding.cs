/*
 * Holds a primary and an alternate Unity key for one input action, reports whether either went
 * down this frame or is held, and converts the pair to a comma-separated string and back. A key
 * set to KeyCode.None is skipped by every input check, so a binding with a single key needs no
 * special case. keyCodeToString and getDescription produce the text shown for a binding, with some
 * keys named through StringList, and isValidKey is a static check of which key codes count as
 * valid.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
    public class Binding : StringSerializable
    {
        /// <summary>
        /// Primary key. When it is None, isActive and isDown ignore it, but getDescription still
        /// prints it.
        /// </summary>
        public KeyCode mKeyCode;
        /// <summary>
        /// Alternate key, None by default. getDescription appends it only when it is not None.
        /// </summary>
        public KeyCode mAltKeyCode;

        /// <summary>
        /// Both keys keep the enum default of zero, which is KeyCode.None, until fromString or the
        /// setters fill them.
        /// </summary>
        public Binding()
        {
        }

        public Binding(KeyCode keyCode, KeyCode altKeyCode = KeyCode.None)
        {
            mKeyCode = keyCode;
            mAltKeyCode = altKeyCode;
        }

        public KeyCode getKeyCode()
        {
            return mKeyCode;
        }

        public KeyCode getAltKeyCode()
        {
            return mAltKeyCode;
        }

        public void setKeyCode(KeyCode keyCode)
        {
            mKeyCode = keyCode;
        }

        public void setAltKeyCode(KeyCode keyCode)
        {
            mAltKeyCode = keyCode;
        }

        /// <summary>
        /// Writes enum names, so A and None give "A,None", which fromString parses back to the same
        /// pair.
        /// </summary>
        public string toString()
        {
            return mKeyCode + "," + mAltKeyCode;
        }

        /// <summary>
        /// Expects at least two comma-separated names. A string without a comma throws
        /// IndexOutOfRangeException at split[1], and an unknown or wrongly cased name makes
        /// Enum.Parse throw. Parts after the second are ignored. The primary key is assigned before
        /// the second name is parsed, so a failure there leaves the binding half-updated.
        /// </summary>
        public void fromString(string str)
        {
            string[] split = str.Split(',');
            mKeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), split[0]);
            mAltKeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), split[1]);
        }

        /// <summary>
        /// Uses Input.GetKeyDown, so this is true only in the frame a key goes down and a held key
        /// reports once. Use isDown for held keys.
        /// </summary>
        public bool isActive()
        {
            if(mKeyCode != KeyCode.None && Input.GetKeyDown(mKeyCode))
            {
                return true;
            }

            if(mAltKeyCode != KeyCode.None && Input.GetKeyDown(mAltKeyCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True on every frame in which either non-None key is held.
        /// </summary>
        public bool isDown()
        {
            if(mKeyCode != KeyCode.None && Input.GetKey(mKeyCode))
            {
                return true;
            }

            if(mAltKeyCode != KeyCode.None && Input.GetKey(mAltKeyCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns two bindings into -1, 1 or 0 for digital movement. negative is checked first, so
        /// holding both gives -1 rather than 0. Neither argument may be null, because isDown is
        /// called on both.
        /// </summary>
        public static float getAxis(Binding negative, Binding positive)
        {
            if(negative.isDown())
            {
                return -1;
            }

            if(positive.isDown())
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Joins both names, e.g. "A, " followed by the StringList text for Space, or returns only
        /// the primary name when the alternate is None.
        /// </summary>
        public string getDescription()
        {
            string returnString = keyCodeToString(mKeyCode);
            if (mAltKeyCode != KeyCode.None)
            {
                returnString += ", " + keyCodeToString(mAltKeyCode);
            }

            return returnString;
        }

		/// <summary>
		/// Keys in this chain get a StringList entry or a literal symbol. Any other key falls back
		/// to its enum name, so KeyCode.F3 gives "F3".
		/// </summary>
		public static string keyCodeToString(KeyCode keyCode)
		{
            if (keyCode == KeyCode.KeypadEnter)
            {
                return StringList.get("keypad_enter");
            }
            else if (keyCode == KeyCode.KeypadMinus)
            {
                return StringList.get("keypad_minus");
            }
            else if (keyCode == KeyCode.KeypadPlus)
            {
                return StringList.get("keypad_plus");
            }
            else if (keyCode == KeyCode.Plus)
            {
                return "+";
            }
            else if (keyCode == KeyCode.Minus)
            {
                return "-";
            }
            else if (keyCode == KeyCode.UpArrow)
            {
                return StringList.get("arrow_up");
            }
            else if (keyCode == KeyCode.DownArrow)
            {
                return StringList.get("arrow_down");
            }
            else if (keyCode == KeyCode.LeftArrow)
            {
                return StringList.get("arrow_left");
            }
            else if (keyCode == KeyCode.Delete)
            {
                return StringList.get("delete");
            }
            else if (keyCode == KeyCode.Backspace)
            {
                return StringList.get("backspace");
            }
            else if (keyCode == KeyCode.Space)
            {
                return StringList.get("space");
            }
            else if (keyCode == KeyCode.Return)
            {
                return StringList.get("return");
            }
            else if (keyCode == KeyCode.RightArrow)
            {
                return StringList.get("arrow_right");
            }
            else if (keyCode == KeyCode.PageUp)
            {
			    return StringList.get("page_up");
            }
            else if (keyCode == KeyCode.PageDown)
            {
                return StringList.get("page_down");
            }
            else if (keyCode == KeyCode.LeftBracket)
            {
                return "[";
            }
            else if (keyCode == KeyCode.RightBracket)
            {
                return "]";
            }
            else if (keyCode == KeyCode.Escape)
            {
                return StringList.get("escape");
            }
            else if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
            {
                return ((int)(keyCode - KeyCode.Alpha0)).ToString();
            }
            else
            {
                return keyCode.ToString();
            }
            
		}

        /// <summary>
        /// True for letters, top-row and keypad digits, F1 to F8, and the listed enter, editing,
        /// arrow, bracket, sign, Tab and page keys. Anything else is false, including None and
        /// Escape. The range checks rely on each range's codes being consecutive in KeyCode.
        /// </summary>
        public static bool isValidKey(KeyCode code)
        {
            if(code >= KeyCode.Alpha0 && code <= KeyCode.Alpha9)
            {
                return true;
            }
            else if(code >= KeyCode.A && code <= KeyCode.Z)
            {
                return true;
            }
            else if(code >= KeyCode.Keypad0 && code <= KeyCode.Keypad9)
            {
                return true;
            }
            else if(code >= KeyCode.F1 && code <= KeyCode.F8)
            {
                return true;
            }
            else if(code == KeyCode.Return)
            {
                return true;
            }
            else if(code == KeyCode.KeypadEnter)
            {
                return true;
            }
            else if (code == KeyCode.KeypadMinus)
            {
                return true;
            }
            else if (code == KeyCode.KeypadPlus)
            {
                return true;
            }
            else if (code == KeyCode.LeftBracket)
            {
                return true;
            }
            else if (code == KeyCode.RightBracket)
            {
                return true;
            }
            else if (code == KeyCode.Delete)
            {
                return true;
            }
            else if (code == KeyCode.Backspace)
            {
                return true;
            }
            else if (code == KeyCode.Space)
            {
                return true;
            }
            else if (code == KeyCode.DownArrow)
            {
                return true;
            }
            else if (code == KeyCode.LeftArrow)
            {
                return true;
            }
            else if (code == KeyCode.RightArrow)
            {
                return true;
            }
            else if (code == KeyCode.UpArrow)
            {
                return true;
            }
            else if (code == KeyCode.Plus)
            {
                return true;
            }
            else if (code == KeyCode.Minus)
            {
                return true;
            }
            else if(code == KeyCode.Tab)
            {
                return true;
            }
            else if (code == KeyCode.PageUp)
            {
                return true;
            }
            else if (code == KeyCode.PageDown)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

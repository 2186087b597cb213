/*
 * Event data pairing a DialogBoxType with a CanClose flag. Both properties have public setters, so
 * a handler can change CanClose and the code that raised the event can read it afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core;
using RENNONEX.Core.Widgets;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.SpriteBatchExt;

using SpriteSheetRuntime;

namespace Wizard.Objects
{
    public class DialogBoxEventArgs : EventArgs
    {
        public DialogBoxType DialogType
        {
            get;
            set;
        }
        public bool CanClose
        {
            get;
            set;
        }
    }
}

/*
 * Holds the fixed screen layout for pay table payout text: anchor positions for twelve entries in
 * rows of three, plus the line count and line spacing of each entry. It also computes where each
 * text line goes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Wizard.Logic;

namespace Wizard.GameScreens
{
    class PayTableHelper
    {
        /// <summary>
        /// Entries 9 to 11 reuse the coordinates of entries 0 to 2 because the screen shows them on
        /// a separate page. The screen adds its own Position to these values.
        /// </summary>
        public static Vector2[] Position = new Vector2[] {
			 new Vector2(360, 128),
			 new Vector2(715, 128),
			 new Vector2(1074, 128),
			  
			 new Vector2(360, 258),
			 new Vector2(715, 258),
			 new Vector2(1074, 258),
			 
			 new Vector2(360, 391),
			 new Vector2(715, 391),
			 new Vector2(1074, 391),
			 
			 new Vector2(360, 128),
			 new Vector2(715, 128),
			 new Vector2(1074, 128)
		};
		public static int[] TextCount = new int[] {
			3, 
			3,
			3,

			3,
			3,
			3,

			3,
			3,
			3,

			3, 
			3,
			3};
		
		public static int[] TextLineOffset = new int[] {
			36, 
			36,
			36,

			36,
			36,
			36,

			36,
			36,
			36,

			36, 
			36,
			36};

		public static Vector2 TextPosition(int a)
		{
			return new Vector2(Position[a].X, Position[a].Y);
		}
		
		public static string FormatPayout(int payout, SpriteFont font)
		{
			return payout.ToString();
		}

		public static Vector2 TextPosition(int a, int b)
		{
			return new Vector2(Position[a].X, Position[a].Y + (b * TextLineOffset[a]));
		}
    }
}

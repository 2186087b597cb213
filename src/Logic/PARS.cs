/*
 * Holds the reel strips for the normal and feature games, read from two semicolon-separated data
 * files, and draws random reel positions from them. Initialize must run first to fill both
 * five-reel arrays; the generation methods then pick one strip per reel by the feature flag.
 * Generate fills a whole SlotMatrix reel by reel through RandomReelStops, which takes three
 * consecutive symbols from a random start, wrapping past the strip's end. GenerateStripe fills a
 * caller-sized stripe and hands a position back through its ref argument for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using RENNONEX.Core.RNG;
using RENNONEX.Core.Compression;

namespace Wizard.Logic
{
	public class PARS
	{
		#region Construction

		/// <summary>
		/// Each line of a file becomes one reel, in reel order, so a file supplies as many lines as
		/// the five-slot arrays allow; int.Parse throws on any field that is not an integer.
		/// </summary>
		private void LoadParsheet(ZipContentManager content)
		{
			string fileName = "Content/Games/Wizard/parsheet.dat";

			using (Stream stream = content.OpenStreamRaw(fileName))
			{
				using (StreamReader sr = new StreamReader(stream))
				{
					int i = 0;

					// The first line is read before Peek is checked, and reading stops once Peek
					// reports no further character.
					do
					{
						vReels[i] = new List<int>();

						string line = sr.ReadLine();
						string[] values = line.Split(new char[] { ';' });

						foreach (string value in values)
						{
							vReels[i].Add(int.Parse(value));
						}

						i++;
					}
					while (sr.Peek() > 0);
				}
			}

			fileName = "Content/Games/Wizard/parsheet_feature.dat";

			using (Stream stream = content.OpenStreamRaw(fileName))
			{
				using (StreamReader sr = new StreamReader(stream))
				{
					int i = 0;

					do
					{
						vReelsFeature[i] = new List<int>();

						string line = sr.ReadLine();
						string[] values = line.Split(new char[] { ';' });

						foreach (string value in values)
						{
							vReelsFeature[i].Add(int.Parse(value));
						}

						i++;
					}
					while (sr.Peek() > 0);
				}
			}
		}

		/// <summary>
		/// Loads both strip sets; it must run before any generation call, since the reel arrays
		/// start empty.
		/// </summary>
		public void Initialize(int reelCount, int reelLength, ZipContentManager content)
		{
			LoadParsheet(content);
		}

		#endregion


		#region Data

		#region Private

		private List<int>[] vReels = new List<int>[5];
		private List<int>[] vReelsFeature = new List<int>[5];


		#endregion
		#endregion

		#region Methods

		#region Public


		/// <summary>
		/// Writes the drawn start into ReelIndex and the three symbols into rows of this reel, one
		/// per row.
		/// </summary>
		public void RandomReelStops(int line, SlotMatrix matrix, bool feature)
		{
			int index = -1;
			
			int[] symbols = new int[3];

			Generate(line, symbols, ref index, feature);

			matrix.ReelIndex[line] = index;
			for (int i = 0; i < matrix.ReelLength; i++)
			{
				matrix.SetValues(line, i, (SlotSymbol)symbols[i]);
			}
		}

		/// <summary>
		/// With reelIndex -1 the start is random; otherwise it steps back reelLength from the given
		/// index. Example: 10-symbol reel, reelLength 3, stripe of 5, random start 8 reads indices
		/// 8, 9, 0, 1, 2, leaving reelIndex at 3, then 0 after the final step back; a next call
		/// turns 0 into -3, wraps to 7 and reads 7, 8, 9, 0, 1.
		/// </summary>
		public void GenerateStripe(int[] stripe, int line, int reelLength, ref int reelIndex, bool feature)
		{
			List<int> reel = (feature) ? vReelsFeature[line] : vReels[line];

			int j = 0;

			if (reelIndex == -1)
			{
				reelIndex = CasinoRNG.GetNumber(0, reel.Count);
			}
			else
			{
				reelIndex = reelIndex - reelLength;
			}

			if (reelIndex < 0)
			{
				reelIndex = reel.Count + reelIndex;
			}

			while (j <= stripe.GetUpperBound(0))
			{
				for (int k = 0; k < reelLength; k++)
				{
					// Wraps the read position to the strip's start.
					if (reelIndex >= reel.Count)
					{
						reelIndex = reelIndex - reel.Count;
					}
					stripe[j] = reel[reelIndex];
					j++;
					reelIndex = reelIndex + 1;

					if (j > stripe.GetUpperBound(0)) break;
				}
			}

			reelIndex = reelIndex - reelLength;

			if (reelIndex < 0)
			{
				reelIndex = reel.Count + reelIndex;
			}
		}


		public void Generate(SlotMatrix matrix, bool feature)
		{
			for (int i = 0; i < matrix.ReelCount; i++)
			{
				RandomReelStops(i, matrix, feature);
			}
		}


		#endregion

		#region Private

		/// <summary>
		/// The random start's upper bound is the strip length minus 3; reading still wraps to index
		/// 0 if it runs past the last symbol.
		/// </summary>
		private void Generate(int line, int[] slotLine, ref int reelIndex, bool feature)
		{
			int rand = CasinoRNG.GetNumber(0, (feature ? vReelsFeature[line] : vReels[line]).Count - 3);

			reelIndex = rand;

			for (int i = 0; i < 3; i++)
			{
				if (feature)
				{
					slotLine[i] = vReelsFeature[line][rand];
					rand++;
					if (rand >= vReelsFeature[line].Count) rand = 0;
				}
				else
				{
					slotLine[i] = vReels[line][rand];
					rand++;

					if (rand >= vReels[line].Count)
					{
						rand = 0;
					}
				}
			}

		}

		#endregion
		#endregion
	}
}

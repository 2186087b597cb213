/*
 * Evaluates every pay line against a SlotMatrix and sums the results into a win for the stake in
 * Einsatz. The constructor builds one PayLine per map from PayLineMapper, and the last line is
 * read as the scatter line. CalculateWinning must run before the win queries, because it resets
 * all lines, re-evaluates each and counts the winners. The map and animation methods clear a grid
 * and then let each won line mark its cells.
 */
using System;
using System.Collections.Generic;
using Wizard;
using Wizard.Objects;
using Wizard.Reels;

namespace Wizard.Logic
{
	public class PayLines
	{
		#region Data

		#region Private

		private List<PayLine> items;

		private List<byte[,]> maps;

		private int winCount;

		private bool feature;
		#endregion

		#region Public

		public float Einsatz { get; set; }
		public float EinsatzLinie { get; set; }

		public bool Feature;

		/// <summary>
		/// Compares the total with ten times the stake; Einsatz 2 with a total of 20 gives 10 and
		/// raises the alert.
		/// </summary>
		public bool WinAlert
		{
			get
			{
				return ((CalcTotalWin() / Einsatz) >= 10.0f);
			}
		}

		public bool ScatterWin
		{
			get { return items[items.Count - 1].LineWon; }
		}

		public int ScatterCount
		{
			get { return items[items.Count - 1].WinCount; }
		}

		public bool WinAlertBorder
		{
			get
			{
				return (WinAlert);
			}
		}

		public byte[,] LineMap(int index)
		{
			return (maps[index]);
		}

		#endregion

		#endregion

		#region Construction

		public PayLines()
		{
			items = new List<PayLine>();
			maps = new List<byte[,]>();
			PayLineMapper.LineMaps(maps);


			for (int i = 0; i < maps.Count; i++)
			{
				// Line numbers passed to PayLine are 1-based, while the indexer and LineMap use
				// 0-based positions.
				PayLine pl = new PayLine(i + 1, this);
				items.Add(pl);
			}
		}

		#endregion

		#region Methods

		#region Public

		public void CalculateWinning(SlotMatrix matrix)
		{
			winCount = 0;
			Reset();

			for (int i = 0; i < items.Count; i++)
			{
				items[i].FromSlotMatrix(matrix);
				if (items[i].CalculateWinning()) winCount++;
			}

			// Three or more scatters set the private feature flag, not the public Feature field.
			feature = (matrix.ScatterCount > 2);
		}

		public int CalcTotalWin()
		{
			int totalWin = 0;
			foreach (PayLine pl in items)
			{
				if (pl.LineWon)
				{
					// Each line is rounded on its own with Math.Round's round-half-to-even rule:
					// multiplier 2.5 with Einsatz 1 adds 2.
					totalWin += (int)Math.Round(pl.Multiplier * Einsatz);
				}
			}

			return totalWin;
		}

		public bool CheckWin(SlotMatrix matrix)
		{
			this.CalculateWinning(matrix);

			// A total exactly equal to Einsatz does not count as a win here; three or more
			// scatters always do.
			return ((matrix.ScatterCount > 2) ||
                (this.CalcTotalWin() > Einsatz));
		}

		public void ToSlotMap(ref int[,] slotMap, bool feature)
		{
			for (int i = slotMap.GetLowerBound(0); i <= slotMap.GetUpperBound(0); i++)
			{
				for (int j = slotMap.GetLowerBound(1); j <= slotMap.GetUpperBound(1); j++)
				{
					slotMap[i, j] = 0;
				}
			}

			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].LineWon)
				{
					items[i].ToSlotMap(ref slotMap, false, feature);
				}
			}
		}

		public void ToAnimationMap(ref int[,] animationMap, bool feature)
		{
			for (int i = animationMap.GetLowerBound(0); i <= animationMap.GetUpperBound(0); i++)
			{
				for (int j = animationMap.GetLowerBound(1); j <= animationMap.GetUpperBound(1); j++)
				{
					animationMap[i, j] = 0;
				}
			}

			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].LineWon)
				{
					items[i].ToAnimationMap(ref animationMap, false, feature);
				}
			}
		}

		public void ToAnimationList(List<SlotAnimationType> list, Slotmachine slotmachine)
		{
			foreach (PayLine pl in items)
			{
				if (pl.LineWon)
				{
					pl.ToAnimationList(list, slotmachine);
				}
			}
		}

		#endregion

		#region Protected

		/// <summary>
		/// Walks lines in order; each still-won line clears any other won line whose EqualWin
		/// matches it, so the earliest of a matching group stays and cleared lines no longer act as
		/// references.
		/// </summary>
		protected void MergeWays()
		{
			PayLine payline = null;
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].LineWon)
				{
					payline = items[i];

					for (int j = 0; j < items.Count; j++)
					{
						if ((!Object.ReferenceEquals(items[j], payline)) && items[j].LineWon && items[j].EqualWin(payline))
						{
							items[j].Reset();
						}
					}
				}
			}
		}

		#endregion


		#region Public

		public PayLine this[int index]
		{
			get
			{
				return items[index];
			}
		}

		public List<PayLine> GetWinLines()
		{
			List<PayLine> winlines = new List<PayLine>();

			for (int i = 0; i < items.Count; i++)
			{
				PayLine pl = items[i];
				if (pl.LineWon) winlines.Add(pl);
			}

			return winlines;
		}

		public void Reset()
		{
			foreach (PayLine pl in items)
			{
				pl.Reset();
			}

			feature = false;
			winCount = 0;
		}

		#endregion
		#endregion

		#region Properties

		#region Public

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public int WinCount
		{
			get
			{
				return winCount;
			}
		}

		public bool HasWon
		{
			get
			{
				return (WinCount > 0);
			}
		}

		public int MaxWinCount
		{
			get
			{
				int maxWinCount = 0;

				foreach (PayLine pl in items)
				{
					if (pl.WinCount > maxWinCount)
						maxWinCount = pl.WinCount;
				}

				return maxWinCount;
			}
		}

		/// <summary>
		/// Returns true when no line has won, since the loop then never rejects.
		/// </summary>
		public bool WinSymbolIs(SlotSymbol symbol)
		{
			foreach (PayLine pl in items)
			{
				if ((pl.LineWon) && (pl.WinSymbol != symbol))
					return false;
			}

			return true;
		}

		/// <summary>
		/// True when some line, the scatter line included, matched five or more symbols.
		/// </summary>
		public bool FiveOfAKind
		{
			get
			{
				return (MaxWinCount > 4);
			}
		}

		#endregion
		#endregion
	}
}

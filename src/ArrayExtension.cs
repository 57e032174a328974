using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Zalvevex.WIF
{
	// ==============================================================================================
	// ============================     Array & List Extension    ===================================
	// ==============================================================================================
	public static class ArrayExtension
	{
		// --- Array, List Extensions -----------------------------------------------

		// --- Adding this class as a core extension of the generic IEnumerable<T> ---
		public static int Length<T>(this IEnumerable<T> ts)
		{
			// Faster paths below avoid enumerating when a count is already stored; only a plain
			// sequence is walked in full.
			if (ts == null)
			{
				throw new ArgumentNullException("IEnumerable<T> ts");
			}

			if (ts is T[])
			{
				var array = ts as T[];
				if (array != null)
				{
					return array.Length;
				}
			}

			if (ts is List<T>)
			{
				var list = ts as List<T>;
				if (list != null)
				{
					return list.Count;
				}
			}

			if (ts is ICollection<T>)
			{
				var collection = ts as ICollection<T>;
				if (collection != null)
				{
					return collection.Count;
				}
			}

			if (ts is ICollection)
			{
				var col = ts as ICollection;
				if (col != null)
				{
					return col.Count;
				}
			}

			int count = 0;
			using (var enumerator = ts.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					++count;
				}
			}

			return count;
		}

		// ------------------------------------------------------------------------
		/// <summary>
		/// Convert BitArray to int
		/// http://stackoverflow.com/questions/2447642/how-to-convert-bitarray-to-int/2447717#2447717
		/// </summary>
		/// <param name="me"></param>
		/// <returns></returns>
		public static int ToInt(this BitArray me)
		{
			int value = 0;
			for (int index = 0; index < me.Length; ++index)
			{
				// The shift runs before each bit is added, so index 0 is the most significant bit.
				// Example: bits {1,1,0} give 0b110 = 6. More than 31 bits overflow the int.
				value <<= 1;
				if (me.Get(index))
				{
					++value;
				}
			}

			return value;
		}

		// ------------------------------------------------------------------------
		/// <summary>
		/// Sum all int values in array (from 0 to Length-1)
		/// </summary>
		/// <returns></returns>
		public static long Sum(this int[] me)
		{
			long sum = 0;
			for (int i = 0; i < me.Length; ++i)
			{
				sum += me[i];
			}

			return sum;
		}

		// --------------------------------------
		public static double Variance(this short[] me)
		{
			int sum = 0;
			double varianceFactor = 0.0;

			int length = me.Length;
			for (int i = 0; i < length; ++i)
			{
				sum += me[i];
			}

			// Sum is an int, so very long arrays of large shorts can overflow it. Division by
			// length gives a population variance; an empty array yields NaN.
			double avg = (double)sum / length;

			// Find the variance
			for (int i = 0; i < length; ++i)
			{
				double temp = me[i] - avg;
				varianceFactor += (temp * temp);
			}

			varianceFactor /= length;

			return varianceFactor;
		}

		// ------------------------------------------------
		public static int[] TopKValuesI(this int[] me, int k)
		{
			// Sanity check
			if (me.Length == 0)
			{
				return null;
			}

			int arrayStart = 0;
			int arrayEndInclusive = me.Length - 1;

			// k is clamped to the array length, so asking for more items than exist returns all
			// indices. A k of zero or less gives lastI = -1 and an empty result.
			int lastI = Math.Min(k - 1, arrayEndInclusive - arrayStart);
			k = lastI + 1;

			// Create the result arrays
			int[] topKValues = new int[k];
			int[] topKValuesI = new int[k];

			if (lastI > -1)
			{
				// First 'k' items
				for (int i = 0; i <= lastI; i++)
				{
					topKValuesI[i] = arrayStart + i;
					topKValues[i] = me[i];
				}

				// Sorting the values with their indices ascending and then reversing only the
				// indices gives indices in descending order of value; topKValues is not reused
				// after this.
				Array.Sort(topKValues, topKValuesI);
				Array.Reverse(topKValuesI);

				// Go through the rest of the values to find any elements > topK
				for (int i = arrayStart + k; i <= arrayEndInclusive; i++)
				{
					// topKValuesI is kept in descending order of value, so lastI always holds the
					// smallest of the current top k; a new value only enters by replacing it.
					if (me[i] > me[topKValuesI[lastI]])
					{
						topKValuesI[lastI] = i;

						// One insertion-sort pass moves the new entry left until the order is
						// descending again; ties stop the pass, so an earlier index stays ahead of
						// a later equal value.
						for (int j = lastI - 1; j >= 0; j--)
						{
							if (me[topKValuesI[j]] >= me[topKValuesI[j + 1]])
							{
								break;
							}
							MathUtils.Swap(ref topKValuesI[j], ref topKValuesI[j + 1]);
						}
					}
				}
			}

			// Return the topK indices
			return topKValuesI;
		}

		// --- ArrayExtension Methods -----------------------------------------------

		// ------------------------------------------------
		/// <summary>
		/// Returns the maximum value in the array
		/// </summary>
		/// <param name="me"></param>
		/// <returns></returns>
		public static short Max(this short[] me)
		{
			// Starting from short.MinValue, an empty array returns short.MinValue.
			short max = short.MinValue;
			for (int i = 0; i < me.Length; ++i)
			{
				if (max < me[i])
				{
					max = me[i];
				}
			}

			return max;
		}

		// ------------------------------------------------
		/// <summary>
		/// Returns the index of the maximum value in the array, -1 if not found
		/// </summary>
		/// <param name="me"></param>
		/// <returns></returns>
		public static int IndexOfMax(this int[] me)
		{
			int max = int.MinValue;
			// Returns -1 for an empty array, and also when every value equals int.MinValue,
			// because the test is strictly less.
			int maxI = -1;
			for (int i = 0; i < me.Length; ++i)
			{
				if (max < me[i])
				{
					max = me[i];
					maxI = i;
				}
			}

			return maxI;
		}

		// --- Vector Compact Methods -----------------------------------------------

		// --------------------------------------
		public static int IndexOfClosest(this List<Vector3> me, Vector3 v)
		{
			// Returns -1 for an empty list. Squared length is compared to avoid a square root; the
			// first of equal distances wins.
			int closestI = -1;
			double miD2 = double.MaxValue;

			for (int i = 0; i < me.Count; ++i)
			{
				Vector3 d = v - me[i];
				double d2 = d.LengthSquared();
				if (d2 < miD2)
				{
					closestI = i;
					miD2 = d2;
				}
			}

			return closestI;
		}

		// --------------------------------------
		public static int IndexOfClosest(this Vector3[] me, Vector3 v)
		{
			int closestI = -1;
			double miD2 = double.MaxValue;

			for (int i = 0; i < me.Length; ++i)
			{
				Vector3 d = v - me[i];
				double d2 = d.LengthSquared();
				if (d2 < miD2)
				{
					closestI = i;
					miD2 = d2;
				}
			}

			return closestI;
		}

		// --------------------------------------
		public static int[] IndicesOfClosest(this Vector3[] me, Vector3[] vs)
		{
			int[] indicesClosest = new int[vs.Length];
			for (int j = 0; j < vs.Length; ++j)
			{
				int closestI = -1;
				double miD2 = double.MaxValue;

				for (int i = 0; i < me.Length; ++i)
				{
					Vector3 d = vs[j] - me[i];
					double d2 = d.LengthSquared();
					if (d2 < miD2)
					{
						closestI = i;
						miD2 = d2;
					}
				}

				// Each query point is matched independently, so several may map to the same index;
				// -1 appears when me is empty.
				indicesClosest[j] = closestI;
			}

			return indicesClosest;
		}

		// --------------------------------------
		public static List<int> IndicesOfClosest(this List<Vector3> me, List<Vector3> vs)
		{
			List<int> indicesClosest = new List<int>();

			for (int j = 0; j < vs.Count; ++j)
			{
				int closestI = -1;
				double miD2 = double.MaxValue;

				for (int i = 0; i < me.Count; ++i)
				{
					Vector3 d = vs[j] - me[i];
					double d2 = d.LengthSquared();
					if (d2 < miD2)
					{
						closestI = i;
						miD2 = d2;
					}
				}

				indicesClosest.Add(closestI);
			}

			return indicesClosest;
		}

		// --- ArrayExtension Permutations ---------------------

		// --------------------------------------
		// Rearrange the values in the array into the next lexicographic permutation
		// 
		// Returns false if the given start sequence was lexicographically 'the greatest', in which case
		// the array is left unchanged.
		public static bool NextPermutation(this int[] me)
		{
			bool result = false;

			int indexI = 0;

			int swapI = 0;

			// Finds the last position where a value is smaller than its right neighbour;
			// everything after it is a non-increasing tail. If none exists the array is the
			// greatest permutation and result stays false.
			for (int n = 0; n < me.Length - 1; ++n)
			{
				if (me[n] < me[n + 1])
				{
					result = true;
					indexI = n;
				}
			}

			// The tail is non-increasing, so the last element greater than me[indexI] is the
			// smallest value that can take its place.
			for (int n = indexI + 1; n < me.Length; ++n)
			{
				if (me[indexI] < me[n])
				{
					swapI = n;
				}
			}

			if (result)
			{
				MathUtils.Swap(ref me[indexI], ref me[swapI]);

				// After the swap the tail is still non-increasing; reversing it makes it
				// ascending, the smallest ordering for that prefix. Example: {1,3,2} swaps to
				// {2,3,1} and reverses the tail to {2,1,3}.
				swapI = me.Length - 1;
				for (int n = indexI + 1; n < swapI; ++n, --swapI)
				{
					MathUtils.Swap(ref me[n], ref me[swapI]);
				}
			}

			return result;
		}

		// --- ArrayExtension Conversions ---------------------

		// --------------------------------------
		public static double[] ToF64(this int[] me)
		{
			double[] result = new double[me.Length];
			for (int i = 0; i < me.Length; ++i)
			{
				result[i] = me[i];
			}

			return result;
		}

		// --- ArrayExtension Finding the Min/Max values ---------------------

		public static int MaxI(this double[] me)
		{
			// Returns 0 for an empty array, which cannot be told apart from a maximum at index 0.
			// The first of equal maxima wins.
			double max = double.MinValue;
			int maxI = 0;
			for (int i = 0; i < me.Length; ++i)
			{
				if (me[i] > max)
				{
					max = me[i];
					maxI = i;
				}
			}

			return maxI;
		}

		public static int MaxI(this short[] me)
		{
			short max = short.MinValue;
			int maxI = 0;
			for (int i = 0; i < me.Length; ++i)
			{
				if (me[i] > max)
				{
					max = me[i];
					maxI = i;
				}
			}

			return maxI;
		}

		public static int MinI(this double[] me)
		{
			double min = double.MaxValue;
			int minI = 0;
			for (int i = 0; i < me.Length; ++i)
			{
				if (me[i] < min)
				{
					min = me[i];
					minI = i;
				}
			}

			return minI;
		}

		public static int MinI(this short[] me)
		{
			short min = short.MaxValue;
			int minI = 0;
			for (int i = 0; i < me.Length; ++i)
			{
				if (me[i] < min)
				{
					min = me[i];
					minI = i;
				}
			}

			return minI;
		}

		// --- ArrayExtension Finding the Min/Max values ---------------------

		public static MathUtils.Range RangeMinMax(this short[] numbers, short? excluded = null)
		{
			short min = short.MaxValue;
			short max = short.MinValue;

			// Elements are taken in pairs so each pair costs three comparisons instead of four.
			// When either element of a pair is the excluded value, only its partner is counted.
			for (int i = 0; i <= numbers.Length - 1 - 1; i += 2)
			{
				if (excluded.HasValue && (numbers[i] == excluded.Value || numbers[i + 1] == excluded.Value))
				{
					short kept = (numbers[i] == excluded.Value) ? numbers[i + 1] : numbers[i];
					if (kept != excluded.Value)
					{
						max = Math.Max(max, kept);
						min = Math.Min(min, kept);
					}
					continue;
				}
				
				if (numbers[i] > numbers[i + 1])
				{
					if (numbers[i] > max)
					{
						max = numbers[i];
					}
					if (numbers[i + 1] < min)
					{
						min = numbers[i + 1];
					}
				}
				else
				{
					if (numbers[i + 1] > max)
					{
						max = numbers[i + 1];
					}
					if (numbers[i] < min)
					{
						min = numbers[i];
					}
				}
			}

			// Compare the last item only for odd # of elements
			if ((numbers.Length & 1) != 0 && !(excluded.HasValue && numbers[numbers.Length - 1] == excluded.Value)) // If array has odd length
			{
				if (max < numbers[numbers.Length - 1])
				{
					max = numbers[numbers.Length - 1];
				}
				if (min > numbers[numbers.Length - 1])
				{
					min = numbers[numbers.Length - 1];
				}
			}

			return new MathUtils.Range(min, max);
		}

		// --- ArrayExtension Indices methods ---------------------

		// --------------------------------------
		public static double StatsAverage(this double[] me, int maxI = -1)
		{
			double avg = 0;
			// maxI is an inclusive last index and -1 means the whole array; an empty array yields
			// NaN from 0/0.
			int lastI = maxI == -1 ? me.Length - 1 : maxI;
			for (int i = 0; i <= lastI; ++i)
			{
				avg += me[i];
			}

			avg /= (lastI + 1);

			return avg;
		}


		// --------------------------------------
		public static double StatsAverage(this short[] me)
		{
			double avg = 0;
			for (int i = 0; i < me.Length; ++i)
			{
				avg += me[i];
			}

			avg /= me.Length;

			return avg;
		}


		// --------------------------------------
		public static double StatsStdDev(this double[] me, double average, int maxI = -1)
		{
			double deviation = 0.0;
			int lastI = maxI == -1 ? me.Length - 1 : maxI;
			for (int i = 0; i <= lastI; ++i)
			{
				double temp = me[i] - average;
				deviation += temp * temp;
			}

			// Divides by n, not n-1, so this is the population standard deviation around the
			// supplied average.
			deviation /= (lastI + 1);
			deviation = Math.Sqrt(deviation);

			return deviation;
		}

		public static double StatsStdDev(this short[] me, double average)
		{
			double deviation = 0.0;

			for (int i = 0; i < me.Length; ++i)
			{
				double temp = me[i] - average;
				deviation += temp * temp;
			}

			deviation /= me.Length;
			deviation = Math.Sqrt(deviation);

			return deviation;
		}

		// --------------------------------------
		// Truncate list after you find the indice of 'keyValue'
		public static int[] IndicesTrim(this double[] me, int[] indicesI, double keyValueToKeep)
		{
			List<int> indicesTrimmedI = new List<int>();

			int lastI = indicesI.Length;
			int foundIndiceI = -1;
			// Searches from the end, so the cut is made after the last index whose value equals
			// keyValueToKeep. If none matches the result is empty.
			for (int i = lastI - 1; i >= 0; --i)
			{
				if (me[indicesI[i]] == keyValueToKeep)
				{
					foundIndiceI = i;

					break;
				}
			}

			if (foundIndiceI >= 0)
			{
				for (int i = 0; i <= foundIndiceI; i++)
				{
					indicesTrimmedI.Add(indicesI[i]);
				}
			}

			return indicesTrimmedI.ToArray();
		}

		// --------------------------------------
		// Only retains peaks above the lowestValueToKeep
		public static int[] IndicesTrimLowValues(this double[] me, int[] indicesI, double lowestValueToKeep)
		{
			List<int> indicesTrimmedI = new List<int>();

			int lastI = indicesI.Length;
			for (int i = 0; i < lastI; ++i)
			{
				if (me[indicesI[i]] >= lowestValueToKeep)
				{
					indicesTrimmedI.Add(indicesI[i]);
				}
			}

			return indicesTrimmedI.ToArray();
		}

		// --------------------------------------
		// Only retains peaks below the highestValueToKeep
		public static int[] IndicesTrimHighValues(this double[] me, int[] indicesI, double highestValueToKeep)
		{
			List<int> indicesTrimmedI = new List<int>();

			int lastI = indicesI.Length;
			for (int i = 0; i < lastI; ++i)
			{
				if (me[indicesI[i]] <= highestValueToKeep)
				{
					indicesTrimmedI.Add(indicesI[i]);
				}
			}

			return indicesTrimmedI.ToArray();
		}

		// --------------------------------------
		/// <summary>
		/// Returns intervals between successive indices for convenience
		/// </summary>
		/// <param name="me"></param>
		/// <param name="indicesI"></param>
		/// <returns></returns>
		public static double[] IndicesDeltas(this double[] me, int[] indicesI)
		{
			List<double> deltaPeak = new List<double>();
			int lastI = indicesI.Length;
			// The result has one entry fewer than indicesI; fewer than two indices give an empty
			// array.
			for (int i = 1; i < lastI; ++i)
			{
				double deltaY = me[indicesI[i]] - me[indicesI[i - 1]];
				deltaPeak.Add(deltaY);
			}

			return deltaPeak.ToArray();
		}

		#region MaximaPeaksForCurve()

		public static int[] MaximaPeaks(this double[] me, int[] localMaximaI)
		{
			List<int> peaks = new List<int>();
			int localMaximaLeftI;
			int localMaximaRightI;

			int lastI = localMaximaI.Length;
			// The first and last entries have one neighbour each and are compared only with it;
			// inner entries must be strictly greater than both neighbours, so a flat top of equal
			// values gives no peak.
			if (lastI > 2)
			{
				localMaximaLeftI = lastI - 1;
				if (me[localMaximaI[0]] > me[localMaximaI[1]])
				{
					peaks.Add(localMaximaI[0]);
				}

				for (int j = 1; j < localMaximaLeftI; ++j)
				{
					localMaximaRightI = j + 1;
					if ((me[localMaximaI[j - 1]] < me[localMaximaI[j]]) && (me[localMaximaI[localMaximaRightI]] < me[localMaximaI[j]]))
					{
						peaks.Add(localMaximaI[j]);
					}
				}

				if (me[localMaximaI[localMaximaLeftI - 1]] < me[localMaximaI[localMaximaLeftI]])
				{
					peaks.Add(localMaximaI[localMaximaLeftI]);
				}
			}
			else if (lastI == 2)
			{
				// With two candidates the larger is kept; on a tie the second wins.
				if (me[localMaximaI[0]] > me[localMaximaI[1]])
				{
					peaks.Add(localMaximaI[0]);
				}
				else
				{
					peaks.Add(localMaximaI[1]);
				}
			}
			else if (lastI == 1)
			{
				peaks.Add(localMaximaI[0]);
			}

			return peaks.ToArray();
		}

		#endregion MaximaPeaksForCurve()

		#region MinimaPeaksForCurve()

		public static int[] MinimaPeaks(this double[] me, int[] localMinimaI)
		{
			List<int> peaks = new List<int>();
			int localMinimaLeftI;
			int localMinimaRightI;

			int lastI = localMinimaI.Length;
			// Mirror of MaximaPeaks: inner entries must be strictly smaller than both neighbours,
			// and each end is compared only with its one neighbour.
			if (lastI > 2)
			{
				localMinimaLeftI = lastI - 1;
				if (me[localMinimaI[0]] < me[localMinimaI[1]])
				{
					peaks.Add(localMinimaI[0]);
				}

				for (int j = 1; j < localMinimaLeftI; ++j)
				{
					localMinimaRightI = j + 1;
					if ((me[localMinimaI[j - 1]] > me[localMinimaI[j]]) && (me[localMinimaI[localMinimaRightI]] > me[localMinimaI[j]]))
					{
						peaks.Add(localMinimaI[j]);
					}
				}

				if (me[localMinimaI[localMinimaLeftI - 1]] > me[localMinimaI[localMinimaLeftI]])
				{
					peaks.Add(localMinimaI[localMinimaLeftI]);
				}
			}
			else if (lastI == 2)
			{
				// With two candidates the smaller is kept; on a tie the second wins.
				if (me[localMinimaI[0]] < me[localMinimaI[1]])
				{
					peaks.Add(localMinimaI[0]);
				}
				else
				{
					peaks.Add(localMinimaI[1]);
				}
			}
			else if (lastI == 1)
			{
				peaks.Add(localMinimaI[0]);
			}

			return peaks.ToArray();
		}

		#endregion MinimaPeaksForCurve()

		// --- Convolution methods ---

		/// ***************************************
		/// Apply fast box filter (average) filter to an image or 1D curve to denoise it
		/// 
		/// https://markheath.net/post/fast-music-beat-detection-algorithm
		/// 
		/// a = average([p((x - radius) % w, y)... p((x + radius) % w, y)]))
		/// for(...)
		/// a += (p((x + radius + 1) % w, y) - p((x - radius) % w, y)) / (2 * radius + 1)
		/// 
		/// ***************************************
		/// <summary>
		/// Apply fast box filter (average) filter to an image or 1D curve to denoise it
		/// </summary>
		/// <param name="src"></param>
		/// <returns></returns>
		public static double[] AverageBox(this double[] src, int radius, double[] dst = null)
		{
			if (dst == null)
			{
				dst = new double[src.Length];
			}

			int diameter = radius + 1 + radius;
			double[] kernel = new double[diameter];
			// The weight is computed in float, so the box kernel sums to 1 only within float
			// precision.
			float avg = 1f / diameter;
			for (int k = 0; k < diameter; ++k)
			{
				kernel[k] = avg;
			}

			Convolve(src, kernel, dst);

			return dst;
		}

		/// ***************************************
		/// <summary>
		/// Applies a linear (tent) filter for smoothing
		/// </summary>
		/// <param name="src"></param>
		/// <param name="radius"></param>
		/// <returns></returns>
		public static double[] AverageTent(this double[] src, int radius, double[] dst = null)
		{
			if (dst == null)
			{
				dst = new double[src.Length];
			}

			int diameter = radius + 1 + radius;
			double[] kernel = new double[diameter];
			double sum = 0;
			for (int k = 0; k < diameter; ++k)
			{
				// Weights rise by 1 from each end toward the centre. Example: radius 2 gives
				// 1,2,3,2,1 with sum 9, so the centre weight is 3/9.
				double v = 1 + Math.Min(k, diameter - 1 - k);
				kernel[k] = v;
				sum += v;
			}
			for (int k = 0; k < diameter; ++k)
			{
				kernel[k] /= sum;
			}

			Convolve(src, kernel, dst);
			return dst;
		}

		/// ***************************************
		/// Convolution filter.
		/// At the boundaries only the part of the kernel inside the array is used and renormalized.
		/// 
		/// http://blog.demofox.org/2015/04/14/bluring-images-using-fast-gaussian-blur-with-nyquist/
		/// 
		///   for(x from 0 to w-1)
		///     dest(x,y) = 0
		///     sumWeights = 0
		///     for(a from -radius to radius)
		///         index = x + a
		///         if((index >= 0) && (index < w))
		///             dest(x,y) += src(index,y) * weight[a + radius]
		///             sumWeights += weight[a + radius]
		///     if(sumWeights > 0)
		///         dest(x,y) /= sumWeights
		///         
		/// ***************************************
		/// <summary>
		/// Convolution filter.
		/// </summary>
		/// <param name="dst"></param>
		/// <param name="src"></param>
		/// <param name="kernel"></param>
		/// <returns></returns>
		public static double[] Convolve(this double[] src, double[] kernel, double[] dst = null)
		{
			if (dst == null)
			{
				dst = new double[src.Length];
			}

			// An even-length kernel has no centre; the loops use radius = Length / 2 on both
			// sides, so only odd lengths line up with kernel indices.
			int radius = kernel.Length / 2;
			// Index 0 covers the left border [0, radius-1] and index 1 the right border
			// [Length-radius, Length-1]. Example: 10 samples and radius 2 give borders 0..1 and
			// 8..9 and a bulk of 2..7.
			int[] leftmost = new int[] { 0, dst.Length - radius };
			int[] rightmost = new int[] { radius - 1, dst.Length - 1 };

			// Pixels touching the border on the left and right side
			for (int j = 0; j < 2; ++j)
			{
				// At the borders only kernel taps inside the array are summed and the result is
				// divided by their total weight, so the edges are not pulled toward zero.
				for (int x = leftmost[j]; x <= rightmost[j]; ++x)
				{
					double sumWts = 0;
					dst[x] = 0;
					for (int k = -radius; k <= radius; ++k)
					{
						int xk = x + k;
						if ((xk >= 0) && (xk < src.Length))
						{
							double wt = kernel[k + radius];
							dst[x] += src[xk] * wt;
							sumWts += wt;
						}
					}

					if (sumWts > 0)
					{
						dst[x] /= sumWts;
					}
				}
			}

			// Fast bulk computation for the pixels away from the border.
			for (int x = rightmost[0] + 1; x <= leftmost[1] - 1; ++x)
			{
				dst[x] = 0;
				for (int k = -radius; k <= radius; ++k)
				{
					int xk = x + k;
					dst[x] += src[xk] * kernel[k + radius];
				}
			}

			return dst;
		}


		// ==============================================================================================
		// ============================     Sorting Media   ===================================
		// ==============================================================================================
		public static void SortBy(this List<Vector3> me, int dim)
		{
			if (dim == 0)
			{
				me.Sort(new Vector3ComparerX());
			}
			else if (dim == 1)
			{
				me.Sort(new Vector3ComparerY());
			}
			else
			{
				me.Sort(new Vector3ComparerZ());
			}
		}




		/// <summary>
		/// Hash functions for values, arrays and lists of vectors
		/// </summary>
		/// <param name="me"></param>
		/// <returns></returns>
		public static int DataHash(this bool me)
		{
			// Single values are XORed with a fixed constant; array hashes XOR these together, so
			// element order is ignored and equal pairs cancel out.
			int k = 0x45;
			int hash = k ^ (me ? 1 : 0);
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this bool[] me)
		{
			int k = 0xDD;
			int hash = k;
			// Each bool hash is 0x45 or 0x44, so an even count of elements cancels the constant
			// and only the parity of trues and of the element count affects the result.
			foreach (bool v in me)
			{
				hash ^= v.DataHash();
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this byte me)
		{
			int k = 0x55;
			int hash = k ^ me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this byte[] me)
		{
			int k = 0xDD;
			int hash = k;
			foreach (byte v in me)
			{
				hash ^= v.DataHash();
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this char me)
		{
			int k = 0x77;
			int hash = k ^ me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this char[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (char v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this short me)
		{
			int k = 0x99;
			int hash = k ^ me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this short[] me)
		{
			int k = 221;
			int hash = k;
			if (me != null)
			{
				foreach (short v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this int me)
		{
			int k = 0x99;
			int hash = k ^ me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this int[] me)
		{
			int k = 0xDD;
			int hash = k;
			foreach (int v in me)
			{
				hash ^= v.DataHash();
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this long me)
		{
			int k = 0x99;
			// Only the low 32 bits of the long are used; values differing above bit 31 collide.
			int hash = k ^ (int)me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this long[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (long v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this uint me)
		{
			int k = 0x99;
			int hash = k ^ (int)me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this uint[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (uint v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static unsafe int DataHash(this float me)
		{
			int k = 0xBB;
			// The float's bit pattern is hashed, so 0.0 and -0.0 hash differently and equal NaNs
			// may not.
			int bits = *(int*)&me;
			int hash = k ^ bits;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this float[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (float v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static unsafe int DataHash(this double me)
		{
			int k = 0xBB;
			long l = *(long*)&me;
			// Both 32-bit halves of the double's bits are folded in so the high-order exponent
			// bits affect the hash.
			int hash = k ^ (int)l ^ (int)(l >> 32);
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this double[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (double v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this ulong me)
		{
			int k = 0xBB;
			int hash = k ^ (int)me;
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this ulong[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (ulong v in me)
				{
					hash ^= v.DataHash();
				}
			}
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this string me)
		{
			int k = 0x143;
			unchecked
			{
				int hash = k;
				if (me != null)
				{
					hash ^= me.ToCharArray().DataHash();
				}
				return hash;
			}
		}

		// ----------------------------------------------
		public static int DataHash(this string[] me)
		{
			int k = 0xDD;
			unchecked
			{
				int hash = k;
				if (me != null)
				{
					foreach (string v in me)
					{
						hash ^= v.DataHash();
					}
				}

				return hash;
			}
		}

		// ----------------------------------------------
		public static int DataHash(this Vector2[] me)
		{
			int k = 0xDD;
			unchecked
			{
				int hash = k;
				if (me != null)
				{
					foreach (Vector2 v in me)
					{
						hash ^= v.DataHash();
					}
				}

				return hash;
			}
		}

		// ----------------------------------------------
		public static int DataHash(this Vector3[] me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (Vector3 v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// -------------------
		public static int DataHash(this List<Vector3> me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (Vector3 v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}


		// ============================     SpaceMapper Stuff    ===================================

		// -------------------
		public static int DataHash(this List<SpaceMapperSimilarity> me)
		{
			int k = 0xDD;
			int hash = k;
			if (me != null)
			{
				foreach (SpaceMapperSimilarity v in me)
				{
					hash ^= v.DataHash();
				}
			}

			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this Color me)
		{
			int k = 0xDD;
			int hash = k;
			hash ^= me.ToArgb();
			return hash;
		}

		// ----------------------------------------------
		public static int DataHash(this DateTime me)
		{
			int k = 0xDD;
			int hash = k;
			// Only the low 32 bits of Ticks are kept.
			hash ^= (int)me.Ticks;
			return hash;
		}

		// ==============================================================================================
		// ============================     Arrays  Extension   =============================
		// ==============================================================================================


		public static T[] Concatenate<T>(T[] a, T[] b) where T : IComparable
		{
			// A null input returns the other array itself, not a copy, so later writes to the
			// result change that array.
			if (a == null)
			{
				return b;
			}
			if (b == null)
			{
				return a;
			}

			T[] combinedArray = new T[(a.Length + b.Length)];

			for (int i = 0; i < a.Length; ++i)
			{
				combinedArray[i] = a[i];
			}

			for (int i = a.Length; i < (a.Length + b.Length); ++i)
			{
				combinedArray[i] = b[i - a.Length];
			}

			return combinedArray;
		}

		// ----------------------------------
		public static int[] Concatenate(int[] a, int[] b)
		{
			if (a == null)
			{
				return b;
			}
			if (b == null)
			{
				return a;
			}

			int[] combinedArray = new int[(a.Length + b.Length)];

			for (int i = 0; i < a.Length; ++i)
			{
				combinedArray[i] = a[i];
			}

			for (int i = a.Length; i < (a.Length + b.Length); ++i)
			{
				combinedArray[i] = b[i - a.Length];
			}

			return combinedArray;
		}

		// --- Conversion to PointF ----------------

		/// <summary>
		/// Convert Vector3[] to PointF[]
		/// </summary>
		/// <param name="vs"></param>
		/// <returns></returns>
		public static PointF[] ToPointF(this Vector3[] vs)
		{
			PointF[] res = new PointF[vs.Length];
			for (int i = 0; i < vs.Length; ++i)
			{
				res[i] = vs[i].ToPointF();
			}

			return res;
		}


		// --- Conversion to VectorN[] ----------------

		/// <summary>
		/// Convert Vector3[] to VectorN[]
		/// </summary>
		/// <param name="vs"></param>
		/// <returns></returns>
		public static VectorN[] ToVectorN(this Vector3[] vs)
		{
			VectorN[] res = new VectorN[vs.Length];
			for (int i = 0; i < vs.Length; ++i)
			{
				res[i] = new VectorN(vs[i].ToF64Array());
			}

			return res;
		}

		// --- Center of Gravity  ----------------

		public static Vector3 CenterOfGravity(this Vector3[] vs)
		{
			Vector3 r = Vector3.V000;
			for (int i = 0; i < vs.Length; ++i)
			{
				r += vs[i];
			}

			// An empty array divides by zero length.
			r /= vs.Length;

			return r;
		}

		// --- Rearrange ----------------

		/// <summary>
		/// Rearrange vals so that values correspond to the sorted indices i.e. ascending order
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="vals"></param>
		/// <param name="indices"></param>
		public static void Rearrange<T>(this T[] vals, int[] indices)
		{
			if (indices.Length != vals.Length)
			{
				throw new ArgumentException("Array and indices array must have the same length.");
			}

			T[] temp = new T[vals.Length];
			for (int i = 0; i < vals.Length; ++i)
			{
				// Gathers rather than scatters: position i receives vals[indices[i]]. A temp copy
				// is needed because sources would be overwritten in place.
				temp[i] = vals[indices[i]];
			}

			for (int i = 0; i < vals.Length; ++i)
			{
				vals[i] = temp[i];
			}
		}

		// ==============================================================================================
		// ============================     Compact Methods     =============================

		/// <summary>
		/// Return the number of elements that are above the expected average. This count is used to 'compact'
		/// arrays.
		/// </summary>
		/// <param name="me"></param>
		/// <param name="maxI"></param>
		/// <returns></returns>
		public static int CompactToAboveAverage(this int[] vals, int maxI = -1)
		{
			// maxI is an inclusive last index; -1 means the whole array. An empty array gives a
			// division by zero below.
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 1. (Sigma) n/ 2. average
			long sumArray = 0;

			// Average in case we need the average (~SIGMA(x))
			for (int i = 0; i <= maxI; ++i)
			{
				sumArray += vals[i];
			}

			// Integer division truncates toward zero, so the threshold can sit just under the true
			// mean for positive sums. Elements are moved down in place, and the order of kept ones
			// is preserved.
			int sigmaAverage = (int)(sumArray / (maxI + 1));

			// 3. Copy all elements == or > average
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] >= sigmaAverage)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// --------------------------------------
		public static int CompactToAboveAverage(this short[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 1. (Sigma) n/ 2. average
			long sumArray = 0;

			// Average in case we need the average (~SIGMA(x))
			for (int i = 0; i <= maxI; ++i)
			{
				sumArray += vals[i];
			}

			short sigmaAverage = (short)(sumArray / (maxI + 1));

			// 3. Copy all elements == or > average
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] >= sigmaAverage)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// ---------------------------------
		public static int CompactToAboveAverage(this double[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 1. (Sigma) n/ 2. average
			double sumArray = 0;

			// Average in case we need the average (~SIGMA(x))
			for (int i = 0; i <= maxI; ++i)
			{
				sumArray += vals[i];
			}

			double sigmaAverage = sumArray / (maxI + 1);

			// 3. Copy all elements == or > average
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] >= sigmaAverage)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// --------------------------
		// Return the number of elements that are below the expected average or a threshold. 
		// This count is used to 'compact' arrays.
		public static int CompactToBelowAverage(this int[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 1. (Sigma) n/ 2. average
			long sumArray = 0;

			// Average in case we need the average (~SIGMA(x))
			for (int i = 0; i <= maxI; ++i)
			{
				sumArray += vals[i];
			}

			int sigmaAverage = (int)(sumArray / (maxI + 1));

			// 3. Copy all elements == or < average
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] <= sigmaAverage)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// -------------------------------
		public static int CompactToBelowAverage(this short[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 1. (Sigma) n/ 2. average
			long sumArray = 0;

			// Average in case we need the average (~SIGMA(x))
			for (int i = 0; i <= maxI; ++i)
			{
				sumArray += vals[i];
			}

			short sigmaAverage = (short)(sumArray / (maxI + 1));

			// 3. Copy all elements == or < average
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] <= sigmaAverage)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// -------------------------------
		public static int CompactToBelowThreshold(this short[] vals, int threshold, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 3. Copy all elements == or < threshold
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] <= threshold)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI - 1; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// -------------------------------
		public static int CompactToAboveThreshold(this short[] vals, int threshold, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 3. Copy all elements == or > threshold
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] >= threshold)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI - 1; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// ------------------------------------------------
		public static int CompactToBelowAverage(this double[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			// 1. (Sigma) n/ 2. average
			double sumArray = 0;

			// Average in case we need the average (~SIGMA(x))
			for (int i = 0; i <= maxI; ++i)
			{
				sumArray += vals[i];
			}

			double sigmaAverage = sumArray / (maxI + 1);

			// 3. Copy all elements == or < average
			int newI = 0;
			for (int i = 0; i <= maxI; ++i)
			{
				if (vals[i] <= sigmaAverage)
				{
					vals[newI++] = vals[i];
				}
			}

			// 4. Return compacted new max i
			return newI; // newMaxI = newI -1, so (newMaxI + 1) = newI
		}

		// ==============================================================================================
		// ============================     Statistics Extensions   =============================

		public static double Average(this int[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			double average = 0.0;

			for (int i = 0; i <= maxI; ++i)
			{
				average += vals[i];
			}

			average /= maxI + 1;

			return average;
		}

		// --------------------------------------
		public static double Average(this short[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			double average = 0.0;

			for (int i = 0; i <= maxI; ++i)
			{
				average += vals[i];
			}

			average /= maxI + 1;

			return average;
		}

		// --------------------------------------
		public static double Average(this double[] vals, int maxI = -1)
		{
			if (maxI == -1)
			{
				maxI = vals.Length - 1;
			}

			double average = 0.0;

			for (int i = 0; i <= maxI; ++i)
			{
				average += vals[i];
			}

			average /= maxI + 1;

			return average;
		}

		// --------------------------------------
		public static double AverageAbovePadding(this short[] vals, int paddingValue)
		{
			double average = 0.0;
			int count = 0;

			for (int i = 0; i < vals.Length; i++)
			{
				if (vals[i] > paddingValue)
				{
					average += vals[i];
					count++;
				}
			}
			// NaN signals that no value exceeded the padding, instead of dividing by zero.
			if (count <= 0)
			{
				return double.NaN;
			}

			return average / count;
		}



		// ===================================  Vector 2 Extension   ===================

		/// <summary>
		/// Backup method... use Vector2.CompareX instead
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static int CompareVector2X(Vector2 a, Vector2 b)
		{
			return a.X.CompareTo(b.X);
		}

		// ==============================================================================================
		// ============================     Statistical Extention    ===================================
		// ==============================================================================================

		#region double[] Methods

		public static void MinAndMax(this double[] xs, out double min, out double max)
		{
			// On an empty array min stays double.MaxValue and max stays double.MinValue; the
			// caller must check the length.
			min = double.MaxValue;
			max = double.MinValue;

			for (int i = 0; i < xs.Length; ++i)
			{
				if (xs[i] < min)
				{
					min = xs[i];
				}
				if (xs[i] > max)
				{
					max = xs[i];
				}
			}
		}


		#endregion

		#region FindMax Methods

		public static void MinAndMax(this short[] xs, out short min, out short max)
		{
			min = short.MaxValue;
			max = short.MinValue;

			for (int i = 0; i < xs.Length; ++i)
			{
				if (xs[i] < min)
				{
					min = xs[i];
				}
				if (xs[i] > max)
				{
					max = xs[i];
				}
			}
		}

		#endregion

		public static void Threshold(this double[] vals, double value)
		{
			for (int i = 0; i < vals.Length; ++i)
			{
				if (vals[i] < value)
				{
					vals[i] = 0.0;
				}
			}
		}

		public static int CountAboveThreshold(this short[] vals, short threshold)
		{
			int count = 0;

			for (int i = 0; i < vals.Length; ++i)
			{
				if (vals[i] > threshold)
				{
					++count;
				}
			}

			return count;
		}

		public static int CountAboveThreshold(this double[] vals, double threshold)
		{
			int count = 0;

			for (int i = 0; i < vals.Length; ++i)
			{
				if (vals[i] > threshold)
				{
					++count;
				}
			}

			return count;
		}

		public static float[] ToFloatArray(this short[] vals)
		{
			float[] newArray = new float[vals.Length];

			for (int i = 0; i < vals.Length; ++i)
			{
				newArray[i] = vals[i];
			}

			return newArray;
		}

		// -------------------

		/// <summary>
		/// Convert short array to byte
		/// http://stackoverflow.com/questions/35630192/c-sharp-convert-from-byte-array-to-int16
		/// </summary>
		/// <param name="vals"></param>
		/// <returns></returns>
		public static byte[] ToByteArray(this short[] vals)
		{
			// BitConverter writes in the machine's byte order, so the layout of each pair of bytes
			// follows the platform.
			byte[] byteArray = new byte[sizeof(short) * vals.Length];

			for (int i = 0; i < vals.Length; ++i)
			{
				byte[] bytes = BitConverter.GetBytes(vals[i]);
				byteArray[sizeof(short) * i + 0] = bytes[0];
				byteArray[sizeof(short) * i + 1] = bytes[1];
			}

			return byteArray;
		}

		public static string ToStr(this List<Vector3> pts)
		{
			int num = (null != pts) ? pts.Count : 0;
			
			Vector3 first = (num > 0) ? pts[0] : Vector3.NewInvalid();
			Vector3 second = (num > 1) ? pts[1] : Vector3.NewInvalid();
			Vector3 third = (num > 2) ? pts[2] : Vector3.NewInvalid();
			Vector3 last = (num > 3) ? pts[num - 1] : Vector3.NewInvalid();

			return VectorArrayExtremaToString(first, second, third, last);
		}

		public static string ToStr(this Vector3[] pts)
		{
			int num = (null != pts) ? pts.Length : 0;
			
			Vector3 first = (num > 0) ? pts[0] : Vector3.NewInvalid();
			Vector3 second = (num > 1) ? pts[1] : Vector3.NewInvalid();
			Vector3 third = (num > 2) ? pts[2] : Vector3.NewInvalid();
			Vector3 last = (num > 3) ? pts[num - 1] : Vector3.NewInvalid();

			return VectorArrayExtremaToString(first, second, third, last);
		}

		// ------------------

		private static string VectorArrayExtremaToString(
			Vector3 first, Vector3 second, Vector3 third, Vector3 last)
		{
			string ret = "@{";
			// The four-point form prints the first point, offsets of the second and third from the
			// first, and the last point in full; fewer points get more decimals.
			if (first.IsValid && second.IsValid && third.IsValid && last.IsValid)
			{
				ret += "(" + first.ToStr(2) + "), ";
				ret += "+(" + (second - first).ToStr(2) + "), ";
				ret += "..., ";
				ret += "+(" + (third - first).ToStr(2) + "), ";
				ret += "(" + last.ToStr(2) + ")";
			}
			else if (first.IsValid && second.IsValid && third.IsValid)
			{
				ret += "(" + first.ToStr(2) + "), ";
				ret += "(" + second.ToStr(2) + ")/+(" + (second - first).ToStr(2) + "), ";
				ret += "(" + third.ToStr(2) + ")/+(" + (third - first).ToStr(2) + ")";
			}
			else if (first.IsValid && second.IsValid)
			{
				ret += "(" + first.ToStr(3) + "), ";
				ret += "(" + second.ToStr(3) + ")/+(" + (second - first).ToStr(3) + ")";
			}
			else if (first.IsValid)
			{
				ret += "(" + first.ToStr(4) + ")";
			}
			else
			{
				ret += "no (valid) points";
			}
			ret += "}";

			return ret;
		}
	}
}

/*
 * Picks a gray-level threshold by Otsu's method on a 256-bin histogram and finds the fullest bin
 * at or above it.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
   {
   #region Using Directives

   using System;

   #endregion // Using Directives

   public static class Otsu
      {
      /// <summary>
      /// Scans bins from the threshold through 254 for the largest count, and ties keep the lower
      /// bin. For example, all pixels in bin 100 give threshold 0 and mode 100.
      /// </summary>
      public static Byte GetOtsuMode(UInt32[] histogramBins)
      {
         Int32 pixel = GetOtsuThreshold(histogramBins);
         UInt32 val = 0;
         Int32 mod = 0;

         for (Int32 i = pixel; i < 255; i++)
         {
            if (histogramBins[i] > val)
            {
               val = histogramBins[i];
               mod = i;
            }
         }

         return (Byte)mod;
      }

      public static Int32 GetOtsuThreshold(UInt32[] histogramBins)
      {
         Single[] vet = new Single[256];
         vet.Initialize();

         for (Int32 k = 1; k != 255; k++)
         {
            Single p0 = Px(0, k, histogramBins);
            Single p1 = Px(k + 1, 255, histogramBins);
            Single p0_p1 = p0 * p1;

            if (p0_p1 == 0)
               p0_p1 = 1;

            // With unnormalized sums M0 = p0·μ0 and M1 = p1·μ1, mx²/(p0·p1) equals p0·p1·(μ0−μ1)².
            // That is the between-class variance scaled by the squared total count, so its maximum
            // marks the Otsu split. An empty class makes mx zero, and the guard above keeps the
            // division defined.
            Single mx = Mx(0, k, histogramBins) * p1 - Mx(k + 1, 255, histogramBins) * p0;

            vet[k] = mx * mx / p0_p1;
         }

         return FindMax(vet, 256);
      }

      private static Single Px(Int32 init, Int32 end, UInt32[] hist)
        {
            UInt32 sum = 0;

            for (Int32 i = init; i <= end; i++)
                sum += hist[i];
            
            return sum;
        }

      private static Single Mx(Int32 init, Int32 end, UInt32[] hist)
        {
            UInt32 sum = 0;

            for (UInt32 i = (UInt32)init; i <= (UInt32)end; i++)
                sum += i * (hist[i]);
            
            return (Single)sum;
        }

      /// <summary>
      /// Return index of the element of max value in a array float
      /// </summary>
      private static Int32 FindMax(Single[] vec, Int32 n)
        {
            // Starts at 0, so when no score is positive, as with a single occupied bin, the
            // threshold is 0.
            Single maxVec = 0; //largest element

            Int32 idx = 0;
            
            for (Int32 i = 1; i < n - 1; i++)
                if (vec[i] > maxVec)
                {
                    maxVec = vec[i];
                    idx = i;
                }
            
            return idx; //index of largest element
        }
      }
   }

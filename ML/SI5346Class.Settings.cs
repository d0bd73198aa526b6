/*
 * Computes divider settings for a clock generator from requested input and output frequencies on
 * two paths, BERT and DSO. It turns them into parallel lists of register addresses and byte values
 * and writes them to the board. CalculateAndWriteOutput, or its UINT32 twin, selects a clock
 * source and calls CalculateOutput. CalculateOutput either reloads cached lists from disk, or runs
 * LoopAndGetDividers and addRemainingRegisters and saves the result. The lists are then stored as
 * a preset through WriteStatusToEEPromPreset and SetPresetConfig; if presets are off or any step
 * fails, they are sent one register at a time with WriteSilabRegister. Index i of the registers
 * list always pairs with index i of the data list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ML
{
//==============================================
// NAME			:	SI5436
// DESCRIPTION	:	This class contains the implementation of the SI5436 Silicon LAB Clock Generator
//==============================================
	public static partial class SI5346Class
	{
		/// <summary>
		/// Calculates the Si5346 registers for the requested frequencies and returns the achieved output frequencies.
		/// Settings are cached under RootClockPath and loaded from there the next time.
		/// </summary>
		public static void CalculateOutput(ref decimal Fin_Bert, ref decimal Fout_BERT, ref decimal Fin_DSO, ref decimal Fout_DSO, ref List<ushort> registers, ref List<ushort> data, Si5436Mode Mode, bool isUsing4006_BW50, SiPLLsToReset PLLsToSoftReset)
		{
			// The cache key is built from the four requested frequencies and the mode only, so the
			// remaining arguments do not change which files are reused.
			string fileName = CachedSettingsFileName(Fin_Bert, Fout_BERT, Fin_DSO, Fout_DSO, Mode);
			// Both files must exist. On a hit the stored lists replace the caller's lists, and the
			// ref frequencies keep the values passed in, so achieved frequencies are only reported
			// by a fresh calculation.
			if (File.Exists(fileName + "r") && File.Exists(fileName + "d"))
			{
				registers = SerializationHelper.DeSerialize<List<ushort>>(fileName + "r");
				data = SerializationHelper.DeSerialize<List<ushort>>(fileName + "d");
				return;
			}

			// Every divider value starts at zero and is filled in through ref by
			// LoopAndGetDividers. Nd is a uint because it is later split into exactly four bytes.
			ulong P = 0, P2 = 0, Rreg = 0, R1reg = 0, R2reg = 0, R3reg = 0, Mn = 0, Nn = 0, Md = 0, M2n = 0, N2n = 0, M2d = 0, N2d = 0;
			uint Nd = 0;
			ushort rDiv0 = 0, rDiv2 = 0;
			// Besides the dividers, this call overwrites Fout_BERT and Fout_DSO with the
			// frequencies the chosen dividers actually produce.
			LoopAndGetDividers(ref Fin_Bert, ref Fout_BERT, ref Fin_DSO, ref Fout_DSO, ref P, ref P2, ref Rreg, ref R1reg, ref R2reg, ref R3reg, ref Mn, ref Nn, ref Md, ref Nd, ref M2n, ref N2n, ref M2d, ref N2d, ref rDiv0, ref rDiv2);
			// Appends to whatever the lists already hold; both callers here pass new empty lists.
			addRemainingRegisters(ref registers, ref data, P, P2, Rreg, R1reg, R2reg, R3reg, Mn, Nn, Md, Nd, M2n, N2n, M2d, N2d, rDiv0, rDiv2, PLLsToSoftReset, Mode);
			// Saved only after the lists are complete, so the next call with the same key skips
			// the search.
			SaveCachedSettings(fileName, registers, data);
		}

		/// <summary>
		/// For each path, finds an even output divider R and an input divider P such that R*Fout
		/// lies in 710..1420 and the phase detector frequency Fin/P is at least 1. It then
		/// expresses M = R*Fout/pfd as Mn/Md, with Md fitting 32 bits. Example: Fin_Bert 100 and
		/// Fout_BERT 50 step R to 16 (product 800), P to 50 and pfd to 2. That gives M 400, Mn
		/// 400*2^31, Md 2^31 and Rreg 7, and the returned Fout_BERT is 2*400*2^31/(2^31*16) = 50.
		/// </summary>
		private static void LoopAndGetDividers(ref decimal Fin_Bert, ref decimal Fout_BERT, ref decimal Fin_DSO, ref decimal Fout_DSO, ref ulong P, ref ulong P2, ref ulong Rreg, ref ulong R1reg, ref ulong R2reg, ref ulong R3reg, ref ulong Mn, ref ulong Nn, ref ulong Md, ref uint Nd, ref ulong M2n, ref ulong N2n, ref ulong M2d, ref ulong N2d, ref ushort rDiv0, ref ushort rDiv2) //ByRef
		{
			var R = default(uint);
			// Defaults used when no fraction is needed; 2147483648 is 2^31, the denominator scale
			// used for whole M values below.
			P = 1uL;
			Rreg = 0uL;
			R1reg = 0uL;
			R2reg = 0uL;
			R3reg = 0uL;
			Mn = 0uL;
			Nn = 0uL;
			Md = 2147483648L;
			Nd = 2684354560;
			M2n = 0uL;
			N2n = 0uL;
			M2d = 2147483648L;
			N2d = 2684354560L;
			decimal bertM = default(decimal);
			decimal bertN = default(decimal);

			ulong bertMInt = 0uL;
			ulong dsoMInt = 0uL;
			uint R2 = 0u;
			P2 = 1uL;
			decimal dsoM = default(decimal);
			decimal dsoN = default(decimal);
			decimal bertNOutFreq = default(decimal);
			decimal dsoNOutFreq = default(decimal);
			decimal bertPfdFreq = default(decimal);
			decimal dsoPfdFreq = default(decimal);
			// Divided by the R*Fout product of each path to give the N ratio, which is scaled by
			// Nd or N2d at the end.
			decimal vcoFreq = 14200m;
			var bertTruncation = 1uL;
			var dsoTruncation = 1uL;

			while (true) 
			{
				// Reset for every R so that the P search restarts from the smallest allowed value.
				bertTruncation = 1000000000000L;
				P = 1uL;
				// Each outer pass tries the next even R (2, 4, 6, ...). Rreg is its register form
				// R/2-1, so R 2 gives 0 and R 16 gives 7.
				R += 2u;
				bertNOutFreq = R * Fout_BERT;
				Rreg = R / 2u - 1u;
				R1reg = Rreg;
				// Raises P until it is at least Fin_Bert/2, while P stays no larger than
				// Fin_Bert*125; this keeps pfd at or below 2. With Fin_Bert 100 the loop stops at
				// P 50.
				while (Fin_Bert / 2m > P || Fin_Bert * 1000M / 8 < P)
				{
					P += 1uL;
				}
				bertPfdFreq = Fin_Bert / P;
				bertM = bertNOutFreq / bertPfdFreq;
				// Steps back one because the inner loop increments P before using it, so its first
				// pass tests this same P.
				P -= 1uL;
				bool nextR = false;
				while (true) 
				{
					P += 1uL;
					bertPfdFreq = Fin_Bert / P;

					bertM = bertNOutFreq / bertPfdFreq;

					bertMInt = (ulong)(bertM);
							
					// Any failed limit abandons this R and moves on to the next even R. Failing
					// limits are M out of range for this product, pfd below 1, or R*Fout outside
					// 710..1420. Since P only grows here, pfd keeps falling, so the search for one
					// R ends once pfd drops below 1.
					if (bertMInt > bertNOutFreq * 1000m / 8 || (bertMInt + 1) < bertNOutFreq / 2 || bertPfdFreq < Decimal.One || bertNOutFreq < 710m || bertNOutFreq > 1420m)
					{
						nextR = true;
						break;
					}
					 if (bertNOutFreq / bertPfdFreq - bertM != 0)
						continue;
					// M is truncated, not rounded, to 9 decimals before the fraction is built, so
					// Mn/Md can be slightly below the exact ratio.
					bertM = bertNOutFreq / bertPfdFreq;
					bertM *= 1000000000m;
					bertM = (ulong) (bertM);
					bertM /= 1000000000m;
					ushort bertMIsWhole = 0;
					bertN = vcoFreq / bertNOutFreq;
					decimal iPart = (ulong)bertM;
					// Compares the integer parts of the value scaled by 10^12; 400 gives 0, while
					// 10.25 gives 250000000000 and takes the fraction path.
					decimal fPart = (ulong)(bertM * 1000000000000L) - (ulong)(iPart * 1000000000000L);
					if (fPart == 0)
						bertMIsWhole = 1;
					else 
					{
						var numerator = 0uL;
						// Mn divided by bertM is kept as the denominator candidate. Both are
						// multiplied by 2^31, and the factor is halved until the denominator fits
						// in 4294967295. The same factor is applied to Mn, so the ratio Mn/Md is
						// unchanged.
						Mn = (ulong)dec2frac(bertM);
						numerator = (ulong)(Mn / bertM);

						var power = 2147483648uL;
						var shift = (ushort)0;
						Md = numerator * power;
						// Each pass halves the scale factor; at shift 31 the factor is 1 and no
						// smaller scaling is possible, so the loop stops there.
						while (Md > 4294967295L)
						{
							shift += 1;
							if (shift == 31)
								break;

							Md = numerator * (power >> shift);
						}
						Mn = Mn * (power >> shift);
						// Fallback when scaling cannot fit. Searches numeratorI from 1 to 4999,
						// and for each one numerator from numeratorI to numeratorI+4999. It stops
						// at the first pair whose numeratorI/numerator plus bertMInt, truncated to
						// 12 decimals, equals bertM. For 10.25 this ends at 1/4.
						if (Md > 4294967295L || shift == 31)
						{
							numerator = 0uL;
							ulong numeratorI = default(ulong);
							decimal iPart2 = default(decimal);
							numeratorI = 1uL;
							for (; numeratorI < 5000uL; numeratorI++)
							{
								numerator = numeratorI;
								for (; numerator < numeratorI + 5000uL; numerator++)
								{
									iPart2 = numeratorI / (decimal)numerator + bertMInt;
									iPart2 *= 1000000000000m;
									iPart2 = (ulong)iPart2;
									iPart2 /= 1000000000000m;
									if (iPart2 - bertM == 0)
										break;
								}
								// The inner break only leaves the inner loop, so the same test is
								// repeated here. If no pair matches, the last values tried are
								// used.
								if ((iPart2 - bertM) == 0)
									break;
							}
							power = 2147483648uL;
							shift = 0;
							// Same fit-to-32-bits scaling. For denominator 4, both 4*2^31 and
							// 4*2^30 exceed 4294967295, so shift ends at 2. Md becomes 2^31 and Mn
							// becomes 41*2^29, still 10.25.
							Md = numerator * power;
							while (Md > 4294967295L)
							{
								shift += 1;
								Md = numerator * (power >> shift);
							}
							Mn = (bertMInt * numerator + numeratorI) * (power >> shift);
						}
					}
					if (bertMIsWhole == 1)
					{
						// Whole M values use the fixed denominator 2^31, so M 400 gives Mn
						// 400*2^31.
						Md = 2147483648L;
						Mn = (ulong)bertM * Md;
					}
					// bertM is recomputed from the full ratio and truncated to 12 decimals. This
					// value, not Mn/Md, is the one compared with Fout_BERT after the loops.
					bertM = bertNOutFreq / bertPfdFreq;
					bertM *= bertTruncation;
					bertM = (ulong)bertM;
					bertM /= bertTruncation;
					// Ends the P search for this R. Because nextR is still false, the outer loop
					// then stops as well.
					if (bertM * bertTruncation - (ulong)(bertM * bertTruncation) == 0)
						break;
				}
				// Only a failed limit reaches this continue, which retries with the next even R.
				if (nextR)
					continue;
				break;
			}

			// Same search for the DSO path with its own R2, P2, M2n and M2d. The brute-force match
			// differs, using 16 decimals instead of 12.
			while (true) 
			{
				dsoTruncation = 1000000000000L;
				P2 = 1uL;
				R2 += 2u;
				dsoNOutFreq = R2 * Fout_DSO;
				R2reg = R2 / 2u - 1u;
				R3reg = R2reg;
				while (Fin_DSO / 2m > P2 || Fin_DSO * 1000M / 8m < P2)
				{
					P2 += 1uL;
				}
				dsoPfdFreq = Fin_DSO / P2;
				dsoM = dsoNOutFreq / dsoPfdFreq;
				P2 -= 1uL;
				bool nextR2 = false;
				while (true) 
				{
					P2 += 1uL;
					dsoPfdFreq = Fin_DSO / P2;

					dsoM = dsoNOutFreq / dsoPfdFreq;

					dsoMInt = (ulong)(dsoM);

					if (dsoMInt > dsoNOutFreq * 1000m / 8 || (dsoMInt + 1) < dsoNOutFreq / 2 || dsoPfdFreq < Decimal.One || dsoNOutFreq < 710m || dsoNOutFreq > 1420m)
					{
						nextR2 = true;
						break;
					}
					if (dsoNOutFreq / dsoPfdFreq - dsoM !=0)
						continue;
					dsoM = dsoNOutFreq / dsoPfdFreq;
					dsoM *= 1000000000m;
					dsoM = (ulong) (dsoM);
					dsoM /= 1000000000m;
					ushort dsoMIsWhole = 0;
					dsoN = vcoFreq / dsoNOutFreq;
					decimal iPart = (ulong)dsoM;
					decimal fPart = (ulong)(dsoM * 1000000000000L) - (ulong)(iPart * 1000000000000L);
					if (fPart == 0)
						dsoMIsWhole = 1;
					else 
					{
						var numerator = 0uL;
						M2n = (ulong)dec2frac(dsoM);
						numerator = (ulong)(M2n / dsoM);

						var power = 2147483648uL;
						var shift = (ushort)0;
						M2d = numerator * power;
						while (M2d > 4294967295L)
						{
							shift += 1;
							if (shift == 31)
								break;
							M2d = numerator * (power >> shift);
						}
						M2n = M2n * (power >> shift);
						if (M2d > 4294967295L || shift == 31)
						{
							numerator = 0uL;
							ulong numeratorI = default(ulong);
							decimal iPart2 = default(decimal);
							numeratorI = 1uL;
							for (; numeratorI < 5000uL; numeratorI++)
							{
								numerator = numeratorI;
								for (; numerator < numeratorI + 5000uL; numerator++)
								{
									iPart2 = numeratorI / (decimal)numerator + dsoMInt;
									// Matches at 16 decimals here, against 12 in the BERT search,
									// so a close but unequal fraction is rejected more often.
									iPart2 *= 10000000000000000m;
									iPart2 = (ulong)iPart2;
									iPart2 /= 10000000000000000m;
									if (iPart2 - dsoM == 0)
										break;
								}
								if ((iPart2 - dsoM) == 0)
									break;
							}
							power = 2147483648uL;
							shift = 0;
							M2d = numerator * power;
							while (M2d > 4294967295L)
							{
								shift += 1;
								M2d = numerator * (power >> shift);
							}
							M2n = (dsoMInt * numerator + numeratorI) * (power >> shift);
						}
					}
					if (dsoMIsWhole == 1)
					{
						M2d = 2147483648L;
						M2n = (ulong)dsoM * M2d;
					}
					dsoM = dsoNOutFreq / dsoPfdFreq;
					dsoM *= dsoTruncation;
					dsoM = (ulong)dsoM;
					dsoM /= dsoTruncation;
					if (dsoM * dsoTruncation - (ulong)(dsoM * dsoTruncation) == 0)
						break;
				}
				if (nextR2)
					continue;
				break;
			}
			// The N numerators are the VCO ratio times the fixed denominators Nd and N2d,
			// truncated to whole numbers.
			bertN *= Nd;
			Nn=(ulong)bertN;
			dsoN *= N2d;
			N2n=(ulong)dsoN;
			// rDiv0 and rDiv2 become 2 when the truncated M ratio differs from the requested
			// output frequency, and 6 when they are equal.
			if (bertM != Fout_BERT) 
				rDiv0 = 2;
			else
				rDiv0 = 6;
			if (dsoM != Fout_DSO) 
				rDiv2 = 2;
			else
				rDiv2 = 6;
			// Reports the frequency the chosen dividers produce, pfd*Mn/(Md*R). It can differ from
			// the request when M was truncated or approximated.
			Fout_BERT = bertPfdFreq * Mn / (Md * R);
			Fout_DSO = dsoPfdFreq * M2n / (M2d * R2);
			return;
		}
		
		/// <summary>
		/// Splits each divider into little-endian bytes and appends one (register, byte) pair per
		/// byte to the two parallel lists, then adds a fixed tail of single writes. Both write
		/// loops send the lists in index order, so the divider bytes always reach the device before
		/// the tail.
		/// </summary>
		private static void addRemainingRegisters(
			ref List<ushort> registers, ref List<ushort> data,
			ulong P, ulong P2, ulong Rreg, ulong R1reg, ulong R2reg, ulong R3reg, ulong Mn, ulong Nn, ulong Md,
			uint Nd, ulong M2n, ulong N2n, ulong M2d, ulong N2d, ushort rDiv0, ushort rDiv2,
			SiPLLsToReset PLLsToSoftReset,
			Si5436Mode Mode)
		{
			ulong tempv;
			// P and P2 are left out in both CDR modes; every other mode writes six bytes of each.
			if (Mode != Si5436Mode.BertDsoCdr && Mode != Si5436Mode.BertDsoCdr_From_RX)
			//register values for P and P2
			{

				// Each step shifts by 8 times the byte index and keeps the low byte, so P 50 gives
				// 50 followed by five zeros.
				tempv = P & 255L;
				ListExtension.push_back(registers, (ushort)520);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P >> 8 & 255L;
				ListExtension.push_back(registers, (ushort)521);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P >> 16 & 255L;
				ListExtension.push_back(registers, (ushort)522);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P >> 24 & 255L;
				ListExtension.push_back(registers, (ushort)523);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P >> 32 & 255L;
				ListExtension.push_back(registers, (ushort)524);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P >> 40 & 255L;
				ListExtension.push_back(registers, (ushort)525);
				ListExtension.push_back(data, (ushort)tempv);


				tempv = P2 & 255L;
				ListExtension.push_back(registers, (ushort)540);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = (P2 >> 8) & 255L;
				ListExtension.push_back(registers, (ushort)541);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = (P2 >> 16) & 255L;
				ListExtension.push_back(registers, (ushort)542);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P2 >> 24 & 255L;
				ListExtension.push_back(registers, (ushort)543);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P2>>32 & 255L;
				ListExtension.push_back(registers, (ushort)544);
				ListExtension.push_back(data, (ushort)tempv);

				tempv = P2>>40 & 255L;
				ListExtension.push_back(registers, (ushort)545);
				ListExtension.push_back(data, (ushort)tempv);
			}

			//register values for R, R2,and R3
			tempv = Rreg & 255L;
			// Rreg, R2reg and R3reg each take three bytes, 24 bits; bits above that are not
			// written.
			ListExtension.push_back(registers, (ushort)592);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Rreg >> 8 & 255L;
			ListExtension.push_back(registers, (ushort)593);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Rreg >> 16 & 255L;
			ListExtension.push_back(registers, (ushort)594);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = R2reg & 255L;
			ListExtension.push_back(registers, (ushort)604);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = R2reg >> 8 & 255L;
			ListExtension.push_back(registers, (ushort)605);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = R2reg >> 16 & 255L;
			ListExtension.push_back(registers, (ushort)606);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = R3reg & 255L;
			ListExtension.push_back(registers, (ushort)607);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = R3reg >> 8 & 255L;
			ListExtension.push_back(registers, (ushort)608);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = R3reg >> 16 & 255L;
			ListExtension.push_back(registers, (ushort)609);
			ListExtension.push_back(data, (ushort)tempv);


			//register values for Nn, Nd, N2n, and N2d

			tempv = Nn & 255L;
			ListExtension.push_back(registers, (ushort)770);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nn>>8 & 255L;
			ListExtension.push_back(registers, (ushort)771);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nn>>16 & 255L;
			ListExtension.push_back(registers, (ushort)772);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nn>>24 & 255L;
			ListExtension.push_back(registers, (ushort)773);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nn>>32 & 255L;
			ListExtension.push_back(registers, (ushort)774);
			ListExtension.push_back(data, (ushort)tempv);

			// The sixth byte is masked to 4 bits, so Nn and N2n carry 44 bits in all, and any
			// higher bits are dropped.
			tempv = Nn>>40 & 15L;
			ListExtension.push_back(registers, (ushort)775);
			ListExtension.push_back(data, (ushort)tempv);

			// Nd and N2d take exactly four bytes, matching their 32-bit range.
			tempv = Nd & 255u;
			ListExtension.push_back(registers, (ushort)776);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nd>>8 & 255u;
			ListExtension.push_back(registers, (ushort)777);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nd>>16 & 255u;
			ListExtension.push_back(registers, (ushort)778);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Nd>>24 & 255u;
			ListExtension.push_back(registers, (ushort)779);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2n & 255L;
			ListExtension.push_back(registers, (ushort)781);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2n>>8 & 255L;
			ListExtension.push_back(registers, (ushort)782);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2n>>16 & 255L;
			ListExtension.push_back(registers, (ushort)783);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2n>>24 & 255L;
			ListExtension.push_back(registers, (ushort)784);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2n>>32 & 255L;
			ListExtension.push_back(registers, (ushort)785);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2n>>40 & 15L;
			ListExtension.push_back(registers, (ushort)786);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2d & 255L;
			ListExtension.push_back(registers, (ushort)787);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2d>>8 & 255L;
			ListExtension.push_back(registers, (ushort)788);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2d>>16 & 255L;
			ListExtension.push_back(registers, (ushort)789);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = N2d>>24 & 255L;
			ListExtension.push_back(registers, (ushort)790);
			ListExtension.push_back(data, (ushort)tempv);


			//register values for Mn, Md, M2n, and M2d

			tempv = Mn & 255L;
			ListExtension.push_back(registers, (ushort)1045);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Mn>>8 & 255L;
			ListExtension.push_back(registers, (ushort)1046);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Mn>>16 & 255L;
			ListExtension.push_back(registers, (ushort)1047);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Mn>>24 & 255L;
			ListExtension.push_back(registers, (ushort)1048);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Mn>>32 & 255L;
			ListExtension.push_back(registers, (ushort)1049);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Mn>>40 & 255L;
			ListExtension.push_back(registers, (ushort)1050);
			ListExtension.push_back(data, (ushort)tempv);

			// Mn and M2n take seven bytes (56 bits), while Md and M2d take four. The 32-bit limit
			// enforced on Md during the search is what lets four bytes hold it.
			tempv = Mn>>48 & 255L;
			ListExtension.push_back(registers, (ushort)1051);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Md & 255L;
			ListExtension.push_back(registers, (ushort)1052);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Md>>8 & 255L;
			ListExtension.push_back(registers, (ushort)1053);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Md>>16 & 255L;
			ListExtension.push_back(registers, (ushort)1054);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = Md>>24 & 255L;
			ListExtension.push_back(registers, (ushort)1055);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n & 255L;
			ListExtension.push_back(registers, (ushort)1301);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n>>8 & 255L;
			ListExtension.push_back(registers, (ushort)1302);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n>>16 & 255L;
			ListExtension.push_back(registers, (ushort)1303);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n>>24 & 255L;
			ListExtension.push_back(registers, (ushort)1304);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n>>32 & 255L;
			ListExtension.push_back(registers, (ushort)1305);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n>>40 & 255L;
			ListExtension.push_back(registers, (ushort)1306);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2n>>48 & 255L;
			ListExtension.push_back(registers, (ushort)1307);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2d & 255L;
			ListExtension.push_back(registers, (ushort)1308);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2d>>8 & 255L;
			ListExtension.push_back(registers, (ushort)1309);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2d>>16 & 255L;
			ListExtension.push_back(registers, (ushort)1310);
			ListExtension.push_back(data, (ushort)tempv);

			tempv = M2d>>24 & 255L;
			ListExtension.push_back(registers, (ushort)1311);
			ListExtension.push_back(data, (ushort)tempv);

			// Constant writes appended after all divider bytes; moving them earlier in the list
			// changes the order in which they reach the device.
			ListExtension.push_back(registers, (ushort)824);
			ListExtension.push_back(data, (ushort)1);

			// DSPLL B
			ListExtension.push_back(registers, (ushort)1044);
			ListExtension.push_back(data, (ushort)1);

			ListExtension.push_back(registers, (ushort)1300);
			ListExtension.push_back(data, (ushort)1);

			ListExtension.push_back(registers, (ushort)560);
			ListExtension.push_back(data, (ushort)15);

			ListExtension.push_back(registers, (ushort)1056);
			ListExtension.push_back(data, (ushort)1);

			ListExtension.push_back(registers, (ushort)1312);
			ListExtension.push_back(data, (ushort)1);

			ListExtension.push_back(registers, (ushort)28);
			ListExtension.push_back(data, (ushort)1);

			ListExtension.push_back(registers, (ushort)2852);
			ListExtension.push_back(data, (ushort)219);

			ListExtension.push_back(registers, (ushort)2853);
			ListExtension.push_back(data, (ushort)0X2);
		}

		/// <summary>
		/// Builds the cache path under RootClockPath from the values' default string forms; the
		/// caller adds 'r' or 'd'. Decimal keeps trailing zeros in its string form, so 100m and
		/// 100.0m produce different file names and separate cache entries.
		/// </summary>
		private static string CachedSettingsFileName(decimal Fin_Bert, decimal Fout_BERT, decimal Fin_DSO, decimal Fout_DSO, Si5436Mode Mode)
		{
			return RootClockPath + "\\ClkConfig\\Si5346\\Bi" + Fin_Bert + "Bo" + Fout_BERT + "Di" + Fin_DSO + "Do" + Fout_DSO + "M" + Mode;
		}

		private static void SaveCachedSettings(string fileName, List<ushort> registers, List<ushort> data)
		{
			// Creates the directory when it is missing, then writes the address list and the data
			// list as two separate files.
			if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));
			SerializationHelper.Serialize(registers, fileName + "r");
			SerializationHelper.Serialize(data, fileName + "d");
		}

		/// <summary>
		/// Maps the board clock mode to the mode used by the calculation. Any value not listed here
		/// falls through to BertDsoExternalClk.
		/// </summary>
		public static Si5436Mode GetSi5436Mode(ClockMode clockMode)
		{

			switch (clockMode) {
				case ClockMode.Loopback:
					return Si5436Mode.BertOnlyOrLoopback;
				case ClockMode.CDR:
					return Si5436Mode.BertDsoCdr;
				case ClockMode.CDR_From_RX:
					return Si5436Mode.BertDsoCdr_From_RX;
				case ClockMode.TCXO:
					return Si5436Mode.BertDsoTCXO;
				default:
					return Si5436Mode.BertDsoExternalClk;
			}
		}

		/// <summary>
		/// Selects the clock source, computes the register lists, and applies board writes specific
		/// to CDR. It then writes the lists either as a preset or one register at a time. The ref
		/// frequencies come back holding the achieved values when a fresh calculation ran.
		/// </summary>
		public static void CalculateAndWriteOutput(ref double Fin_BERT, ref double Fout_BERT, ref double Fin_DSO, ref double Fout_DSO, ClockMode clockMode, AccessBoardRegisterDelegate AccessBoardRegister, ushort bitRateMbps, SiPLLsToReset PLLsToSoftReset = SiPLLsToReset.PLL_B_DSO, ushort chanIdx = 0)
		{
			// Fin_BERT is always input selected frequency
			// Fout_BERT depends on the bert speed selected (sprReg)
			// Fin_DSO - some fixed frequency that depends on the external or internal oscilloscope clock source.
			Si5436Mode Mode = GetSi5436Mode(clockMode);

			// Boards in this list skip both the clock source selection and the CDR writes after
			// the calculation; for them only the calculation and the register writes run.
			if (FenlatoFrameVariables.Board_Id != BOARDID.ML4004_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4024_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4044_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4144_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4270_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4244_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4344_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4644_REVA && FenlatoFrameVariables.Board_Id != BOARDID.ML4079 && FenlatoFrameVariables.Board_Id != BOARDID.ML4145_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4245_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4146_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4645_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4939_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4179_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4279){

				//Select clock source
				switch (Mode) {
					case Si5436Mode.BertOnlyOrLoopback:
						// The bit rate is passed by ref as the value written. Loopback and
						// external clock make the identical call, and modes not listed here write
						// nothing.
						AccessBoardRegister(0x1, 0x1, 0x103, ref bitRateMbps);
						break;
					case Si5436Mode.BertDsoExternalClk:
						AccessBoardRegister(0x1, 0x1, 0x103, ref bitRateMbps);
						break;
					case Si5436Mode.BertDsoCdr:
					case Si5436Mode.BertDsoCdr_From_RX:
						// Board_Id is compared with a plain number here rather than a BOARDID
						// member.
						if (FenlatoFrameVariables.Board_Id == 4839)
							AccessBoardRegister(0x1, 0x0, 0x109, ref bitRateMbps);
						else
							AccessBoardRegister(0x1, 0x0, 0x205, ref bitRateMbps);
						break;
				}


			}

			var registers = new List<ushort>();
			var data = new List<ushort>();

			ushort Board_Rev = 0;
			// The revision comes back through the ref argument. Only board ID 4006 with revision
			// 50 sets the flag passed to CalculateOutput.
			AccessBoardRegister(0x0, 0x0, 0x1E, ref Board_Rev);
			CalculateOutput(ref Fin_BERT, ref Fout_BERT, ref Fin_DSO, ref Fout_DSO, ref registers, ref data, Mode, (Board_Rev == 50 && FenlatoFrameVariables.Board_Id == 4006), PLLsToSoftReset);

			// CDR is known only after calculating settings, add necessary extra register
			if (FenlatoFrameVariables.Board_Id != BOARDID.ML4004_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4024_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4044_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4144_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4270_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4244_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4344_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4644_REVA && FenlatoFrameVariables.Board_Id != BOARDID.ML4079 && FenlatoFrameVariables.Board_Id != BOARDID.ML4145_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4245_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4146_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4645_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4939_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4179_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4279){

				// Uses the non-short-circuit |, so both comparisons are evaluated. The block runs
				// for the CDR mode, or whenever clockMode is CDR_From_RX.
				if (Mode == Si5436Mode.BertDsoCdr | clockMode == ClockMode.CDR_From_RX) {
					ushort ClockDiv;
					ushort tmp = 0;
					// Board 4025 passes the channel index here; every other board passes 3.
					ClockDiv = FenlatoFrameVariables.Board_Id == 4025 ? chanIdx : (ushort)0x3;
					AccessBoardRegister(0x1, ClockDiv, 0x103, ref bitRateMbps);
					if (clockMode == ClockMode.CDR_From_RX)
					{
						// Each write to 0x200 precedes an access to 0x201 in this fixed order. The
						// value read from 0x201 is written back with bit 14 set, so its other bits
						// are kept.
						tmp = 0X12;
						AccessBoardRegister(0x1, 0x0, 0X200, ref tmp); //My address extension register
						AccessBoardRegister(0x0, 0x0, 0X201, ref tmp); // My base register
						tmp = (ushort)(tmp | (0x1 << 14));
						AccessBoardRegister(0x1, 0x0, 0X201, ref tmp); // My base register
						tmp = 0X2D;
						AccessBoardRegister(0x1, 0x0, 0X200, ref tmp); // CLOCK3_AFTER_CLOCK2 bit 15 = 1
						tmp = 0X8065;
						AccessBoardRegister(0x1, 0x0, 0X201, ref tmp); // My base register
					}
				}
			}

			bool writingPreset = false;
			if (FenlatoFrameVariables.IsUsingPresets) {
		 
				//' First Save the results to the NVM EEPROM of the Clock IC
				for (int idx = 0; idx < registers.Count; idx++) {
					// writingPreset is forced true only at index 0. After the first failed write
					// it stays false, and the && skips every remaining EEPROM write.
					ushort uintR = registers[idx];
					ushort uintD = data[idx];
					
					// This time only the high 8 bits...
					writingPreset = (idx == 0 || writingPreset) && WriteStatusToEEPromPreset((ushort)(201 + uintR * 4), (byte)(uintD >> 8), AccessBoardRegister);
					// ...and the lower 8 bits
					writingPreset = writingPreset && WriteStatusToEEPromPreset((ushort)(202 + uintR * 4), (byte) uintD, AccessBoardRegister);
				}

				// The preset is activated only after every byte was stored; with empty lists
				// writingPreset stays false and this call is skipped.
				writingPreset = writingPreset && SetPresetConfig(FenlatoFrameVariables.GuiPresetIndex, AccessBoardRegister);
			}

			// Used when presets are off or any preset step failed; then every pair is written
			// directly, in list order, even if part was already stored.
			if (!writingPreset) {
			    // Slow!! send each register one at a time
				for (int idx = 0; idx < registers.Count; idx++) {
					WriteSilabRegister(registers[idx], data[idx], AccessBoardRegister); //issue a command to the clock chip
				}
			}
		}

		/// <summary>
		/// Same sequence as CalculateAndWriteOutput, except that the clock source and CDR divider
		/// writes pass a 32-bit bit rate through the UInt32 delegate. The revision read, the extra
		/// CDR writes and the register writes still use the 16-bit delegate.
		/// </summary>
		public static void CalculateAndWriteOutput_UINT32(ref double Fin_BERT, ref double Fout_BERT, ref double Fin_DSO, ref double Fout_DSO, ClockMode clockMode, AccessBoardRegisterDelegate AccessBoardRegister, AccessBoardRegisterUInt32Delegate AccessBoardRegisterUInt32, uint bitRateMbps, SiPLLsToReset PLLsToSoftReset = SiPLLsToReset.PLL_B_DSO, ushort chanIdx = 0)
		{
			// Fin_BERT is always input selected frequency
			// Fout_BERT depends on the bert speed selected (sprReg)
			// Fin_DSO - some fixed frequency that depends on the external or internal oscilloscope clock source.
			Si5436Mode Mode = GetSi5436Mode(clockMode);

			if (FenlatoFrameVariables.Board_Id != BOARDID.ML4004_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4024_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4044_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4144_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4270_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4244_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4344_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4644_REVA && FenlatoFrameVariables.Board_Id != BOARDID.ML4079 && FenlatoFrameVariables.Board_Id != BOARDID.ML4145_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4245_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4146_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4645_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4939_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4179_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4279){

				//Select clock source
				switch (Mode) {
					case Si5436Mode.BertOnlyOrLoopback:
						AccessBoardRegisterUInt32(0x1, 0x1, 0x103, ref bitRateMbps);
						break;
					case Si5436Mode.BertDsoExternalClk:
						AccessBoardRegisterUInt32(0x1, 0x1, 0x103, ref bitRateMbps);
						break;
					case Si5436Mode.BertDsoCdr:
					case Si5436Mode.BertDsoCdr_From_RX:
						if (FenlatoFrameVariables.Board_Id == 4839)
							AccessBoardRegisterUInt32(0x1, 0x0, 0x109, ref bitRateMbps);
						else
							AccessBoardRegisterUInt32(0x1, 0x0, 0x205, ref bitRateMbps);
						break;
				}
			}

			var registers = new List<ushort>();
			var data = new List<ushort>();

			ushort Board_Rev = 0;
			AccessBoardRegister(0x0, 0x0, 0x1E, ref Board_Rev);
			CalculateOutput(ref Fin_BERT, ref Fout_BERT, ref Fin_DSO, ref Fout_DSO, ref registers, ref data, Mode, (Board_Rev == 50 && FenlatoFrameVariables.Board_Id == 4006), PLLsToSoftReset);

			// CDR is known only after calculating settings, add necessary extra register
			if (FenlatoFrameVariables.Board_Id != BOARDID.ML4004_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4024_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4044_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4144_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4270_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4244_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4344_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4644_REVA && FenlatoFrameVariables.Board_Id != BOARDID.ML4079 && FenlatoFrameVariables.Board_Id != BOARDID.ML4145_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4245_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4146_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4645_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4939_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4179_revA && FenlatoFrameVariables.Board_Id != BOARDID.ML4279){

				if (Mode == Si5436Mode.BertDsoCdr | clockMode == ClockMode.CDR_From_RX) {
					ushort ClockDiv;
					ushort tmp = 0;
					ClockDiv = FenlatoFrameVariables.Board_Id == 4025 ? chanIdx : (ushort)0x3;
					AccessBoardRegisterUInt32(0x1, ClockDiv, 0x103, ref bitRateMbps);
					if (clockMode == ClockMode.CDR_From_RX)
					{
						tmp = 0X12;
						AccessBoardRegister(0x1, 0x0, 0X200, ref tmp); //My address extension register
						AccessBoardRegister(0x0, 0x0, 0X201, ref tmp); // My base register
						tmp = (ushort)(tmp | (0x1 << 14));
						AccessBoardRegister(0x1, 0x0, 0X201, ref tmp); // My base register
						tmp = 0X2D;
						AccessBoardRegister(0x1, 0x0, 0X200, ref tmp); // CLOCK3_AFTER_CLOCK2 bit 15 = 1
						tmp = 0X8065;
						AccessBoardRegister(0x1, 0x0, 0X201, ref tmp); // My base register
					}
				}
			}

			bool writingPreset = false;
			if (FenlatoFrameVariables.IsUsingPresets) {
		 
				//' First Save the results to the NVM EEPROM of the Clock IC
				for (int idx = 0; idx < registers.Count; idx++) {
					ushort uintR = registers[idx];
					ushort uintD = data[idx];
					
					// This time only the high 8 bits...
					writingPreset = (idx == 0 || writingPreset) && WriteStatusToEEPromPreset((ushort)(201 + uintR * 4), (byte)(uintD >> 8), AccessBoardRegister);
					// ...and the lower 8 bits
					writingPreset = writingPreset && WriteStatusToEEPromPreset((ushort)(202 + uintR * 4), (byte) uintD, AccessBoardRegister);
				}

				writingPreset = writingPreset && SetPresetConfig(FenlatoFrameVariables.GuiPresetIndex, AccessBoardRegister);
			}

			if (!writingPreset) {
				// Slow!! send each register one at a time
				for (int idx = 0; idx < registers.Count; idx++) {
					WriteSilabRegister(registers[idx], data[idx], AccessBoardRegister); //issue a command to the clock chip
				}
			}
		}

		/// <summary>
		/// Stores the preset index, issues the load command and waits for it to finish. Each call
		/// after a failure is skipped by &amp;&amp;, so the first failing access makes the result
		/// false.
		/// </summary>
		static bool SetPresetConfig(int presetIndex, AccessBoardRegisterDelegate AccessBoardRegister)
		{
			bool RetOk = true;
			// Write to the EEPROM the Index of the preset to load at boot time
			ushort uintTmp = 1; 
			RetOk = AccessBoardRegister(0x1, 0x0, 0x0062, ref uintTmp);

			uintTmp = (ushort)presetIndex;
			RetOk = RetOk && AccessBoardRegister(0x1, 0x0, 0x027D, ref uintTmp);

			// Waits 300 ms between storing the index and issuing the load command.
			System.Threading.Thread.Sleep(300);

			//' This is our command to load the preset
			ushort configNum = (ushort)presetIndex;
			RetOk = RetOk && AccessBoardRegister(0x1, 0x0, 0x223, ref configNum);

			//' Now poll the board to check whether the preset command was done
			ushort tmp = 0;
			// Repeats the read while it succeeds and returns 1; the loop has no count limit, so it
			// ends only on another value or a failed access.
			do {
				RetOk = RetOk && AccessBoardRegister(0x0, 0x1, 0x43, ref tmp);
			} while (RetOk && tmp == 1);
			return RetOk;
		}
	}
}

/*
 * Builds the failure messages shown for an inspection that did not pass. Each method checks pass
 * flags on an evaluation result, and for each failed flag it sends a short message key through
 * Localize and FormatAux, filled with the limit taken from the criteria or zone rules. The two
 * criteria methods return one string, empty when the check passes. The zone methods return a list
 * with one entry per failed rule, empty when all rules pass. Count and sum keys carry a bracketed
 * suffix that marks which minimum-size filters are set, and area-sum keys end in a unit letter.
 */
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Profiles;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek {
    public static class FailureTextProvider {

		/// <summary>
		/// Returns the empty string unless the core saturation check failed, in which case the
		/// maximum percent, with one decimal, fills the message.
		/// </summary>
		public static string GetCoreSaturationFailure(EvaluationResult result, InspectionCriteria criteria) {
			string failure = string.Empty;
			if (result.PassesCoreSaturation == false) {
				failure = "FAIL:CoreSat".Localize().FormatAux(criteria.MaxCoreSaturationPercent.ToString("f1"));
			}
			return failure;
		}
		public static string GetEpoxyRingGapFailure(EvaluationResult result, InspectionCriteria criteria) {
			string failure = string.Empty;
			if (result.PassesEpoxyRingGap == false) {
				failure = "FAIL:Epoxy".Localize().FormatAux(criteria.MaxEpoxyRingGap.ToString("f1"));
			}
			return failure;
		}
		/// <summary>
		/// The scratch-count rule has two keys. A minimum width above zero selects S-N[W] so the
		/// text can name it, e.g. at most 5 scratches of at least 2.0 gives arguments (5, "2.0").
		/// Otherwise S-N gets only the count.
		/// </summary>
		public static IList<string> GetScratches(InspectionZone rules, ZoneEvaluationResult result) {
			IList<string> list = new List<string>();
			if (result.PassesMaxScratchWidth == false) {
				list.Add("S-W".Localize().FormatAux(rules.MaximumScratchWidth.ToString("f1")));
			}
			if (result.PassesMaxNumScratches == false) {
				if (rules.MinimumScratchWidth > 0D) {
					list.Add("S-N[W]".Localize().FormatAux(rules.MaximumNumScratches, rules.MinimumScratchWidth.ToString("f1")));
				} else {
					list.Add("S-N".Localize().FormatAux(rules.MaximumNumScratches));
				}
			}
			return list;
		}
		public static IList<string> GetDefects(InspectionZone rules, ZoneEvaluationResult result) {
			IList<string> list = new List<string>();
			if (result.PassesMaxDefectDiam == false) {
				list.Add("D-D".Localize().FormatAux(rules.MaximumDefectDiameter));
			}
			// One-slot condition id. It stays [_] when no minimum diameter is set, and becomes [D]
			// with that minimum as a parameter when one is.
			string short_cond_id = "[_]";	// underbar.
			IList<string> cond_params = new List<string>();
			if (rules.MinimumDefectDiameter > 0D) {
				short_cond_id = "[D]";
				cond_params.Add(rules.MinimumDefectDiameter.ToString("f1"));
			}
			IEnumerable<string> cond_param_prefix = cond_params;

			if (result.PassesMaxNumDefects == false) {
				// The count limit is inserted at index 0, ahead of any minimum parameter, so a
				// limit of 10 particles with a minimum of 3.0 gives key D-N[D] with arguments (10,
				// "3.0").
				list.Add(("D-N" + short_cond_id).Localize().FormatAux(cond_param_prefix.Insert(rules.MaximumNumDefectParticles.ToString(), 0).ToArray()));
			}
			if (result.PassesMaxDefectAreaSum == false) {
				string short_area_unit;
				double maximumDefectAreaSum = 0;
				// An absolute limit is shown as stored, with unit letter A. Otherwise the limit is
				// shown as a percent of the zone area with letter P, e.g. 50 on a zone area of
				// 1000 gives 5.0.
				if (rules.MaxDefectAreaSumUnitType == UnitType.Absolute) {
					short_area_unit = "A";
					maximumDefectAreaSum = rules.MaximumDefectAreaSum;
				} else {
					short_area_unit = "P";
					maximumDefectAreaSum = (rules.MaximumDefectAreaSum * 100 / rules.GetZoneArea());
				}
				// Here the sum limit comes after the minimum parameters, the reverse of the count
				// message's order.
				list.Add(("D-AS" + short_cond_id + short_area_unit).Localize().FormatAux(cond_param_prefix.Add(maximumDefectAreaSum.ToString("f1")).ToArray()));
			}
			return list;
		}
		public static IList<string> GetContamination(InspectionZone rules, ZoneEvaluationResult result) {
			IList<string> list = new List<string>();
			if (result.PassesMaxDirtDiam == false) {
				list.Add("C-D".Localize().FormatAux(rules.MaximumDirtDiameter.ToString("f1")));
			}
			if (result.PassesMaxDirtArea == false) {
				list.Add("C-A".Localize().FormatAux(rules.MaximumDirtArea.ToString("f1")));
			}
			// Two-slot id with one slot per optional minimum: diameter only gives [D_], area only
			// gives [_A], and both give [DA]. Parameters are added in the same diameter-then-area
			// order, so argument positions follow the slots.
			StringBuilder cond_id_tmplt = new StringBuilder("[__]", 4);	// half-underbars.
			List<string> cond_params = new List<string>();
			if (rules.MinimumDirtDiameter > 0D) {
				cond_id_tmplt[1] = 'D';
				cond_params.Add(rules.MinimumDirtDiameter.ToString("f1"));
			}
			if (rules.MinimumDirtArea > 0D) {
				cond_id_tmplt[2] = 'A';
				cond_params.Add(rules.MinimumDirtArea.ToString("f1"));
			}
			string short_cond_id = cond_id_tmplt.ToString();
			IEnumerable<string> cond_param_prefix = cond_params;

			if (result.PassesMaxNumDirtParticles == false) {
				list.Add(("C-N" + short_cond_id).Localize().FormatAux(cond_param_prefix.Insert(rules.MaximumNumDirtParticles.ToString(), 0).ToArray()));
			}
			if (result.PassesMaxDirtDiamSum == false) {
				// Same suffix and minimum parameters as the count message, with the diameter-sum
				// limit appended last.
				list.Add(("C-DS" + short_cond_id).Localize().FormatAux(cond_param_prefix.Add(rules.MaximumDirtDiameterSum.ToString("f1")).ToArray()));
			}
			if (result.PassesMaxDirtAreaSum == false) {
				string short_area_unit;
				double maximumDirtAreaSum = 0;
				if (rules.MaxDirtAreaSumUnitType == UnitType.Absolute) {
					short_area_unit = "A";
					maximumDirtAreaSum = rules.MaximumDirtAreaSum;
				} else {
					short_area_unit = "P";
					maximumDirtAreaSum = (rules.MaximumDirtAreaSum * 100 / rules.GetZoneArea());
				}
				list.Add(("C-AS" + short_cond_id + short_area_unit).Localize().FormatAux(cond_param_prefix.Add(maximumDirtAreaSum.ToString("f1")).ToArray()));
			}
			return list;
		}
		public static IList<string> GetPitsAndChips(InspectionZone rules, ZoneEvaluationResult result) {
			IList<string> list = new List<string>();
			if (result.PassesMaxChipDiam == false) {
				list.Add("PC-D".Localize().FormatAux(rules.MaximumChipDiameter.ToString("f1")));
			}
			if (result.PassesMaxChipArea == false) {
				list.Add("PC-A".Localize().FormatAux(rules.MaximumChipArea.ToString("f1")));
			}
			if (result.PassesMaxChipRadExt == false) {
				list.Add("PC-R".Localize().FormatAux(rules.MaximumChipRadialExtent.ToString("f1")));
			}
			// Three slots, for diameter, area and radial extent in that order, e.g. only a minimum
			// radial extent gives [__R] with one parameter.
			StringBuilder cond_id_tmplt = new StringBuilder("[___]", 5);	// half-underbars.
			List<string> cond_params = new List<string>();
			if (rules.MinimumChipDiameter > 0D) {
				cond_id_tmplt[1] = 'D';
				cond_params.Add(rules.MinimumChipDiameter.ToString("f1"));
			}
			if (rules.MinimumChipArea > 0D) {
				cond_id_tmplt[2] = 'A';
				cond_params.Add(rules.MinimumChipArea.ToString("f1"));
			}
			if (rules.MinimumChipRadialExtent > 0D) {
				cond_id_tmplt[3] = 'R';
				cond_params.Add(rules.MinimumChipRadialExtent.ToString("f1"));
			}
			string short_cond_id = cond_id_tmplt.ToString();
			IEnumerable<string> cond_param_prefix = cond_params;

			if (result.PassesMaxNumChipParticles == false) {
				list.Add(("PC-N" + short_cond_id).Localize().FormatAux(cond_param_prefix.Insert(rules.MaximumNumChipParticles.ToString(), 0).ToArray()));
			}
			if (result.PassesMaxChipDiamSum == false) {
				list.Add(("PC-DS" + short_cond_id).Localize().FormatAux(cond_param_prefix.Add(rules.MaximumChipDiameterSum.ToString("f1")).ToArray()));
			}
			if (result.PassesMaxChipAreaSum == false) {
				string short_area_unit;
				double maximumChipAreaSum = 0;
				if (rules.MaxChipAreaSumUnitType == UnitType.Absolute) {
					short_area_unit = "A";
					maximumChipAreaSum = rules.MaximumChipAreaSum;
				} else {
					short_area_unit = "P";
					// Same percent conversion as for defects, e.g. 20 on a zone area of 400 shows
					// 5.0 with key suffix P.
					maximumChipAreaSum = (rules.MaximumChipAreaSum * 100 / rules.GetZoneArea());
				}
				list.Add(("PC-AS" + short_cond_id + short_area_unit).Localize().FormatAux(cond_param_prefix.Add(maximumChipAreaSum.ToString("f1")).ToArray()));
			}
			if (result.PassesMaxChipRadExtSum == false) {
				list.Add(("PC-RS" + short_cond_id).Localize().FormatAux(cond_param_prefix.Add(rules.MaximumChipRadialExtentSum.ToString("f1")).ToArray()));
			}
			return list;
		}

	}
}

/*
 * Supplies the built-in adjustment values a preset shape starts with, and releases the shape's
 * guide data. GetDefaultPathAdjValues maps a shape type to a new dictionary of named float values.
 * The keys are "adj", "adj1" to "adj8", "hf" and "vf", chosen case by case in one switch. A shape
 * type with no defaults gets an empty dictionary, never null. Close clears the _shapeGuide field
 * and sets it to null, and it does nothing if the field is already null.
 */
using System.Collections.Generic;
using Syncfusion.DocIO.DLS;

namespace Syncfusion.DocIO.Rendering
{
    internal partial class ShapePath
    {
        #region Methods
        /// <summary>
        /// Method to get Default PathAdj Values
        /// </summary>
        /// <param name="shapeType"></param>
        /// <returns>Default PathAdj Values</returns>
        private Dictionary<string, float> GetDefaultPathAdjValues(AutoShapeType shapeType)
        {
            // A new dictionary is built on each call, so a caller may add to it or overwrite
            // entries without changing the defaults any later call returns. It is returned even
            // when no case adds anything.
            Dictionary<string, float> defaultValues = new Dictionary<string, float>();
            // Cases match on the enum's underlying integer, so the numeric casts such as
            // (AutoShapeType)227 select values that have no named member here. Several labels
            // stacked over one body share the same defaults, and a type not listed at all leaves
            // the switch with the dictionary still empty.
            switch (shapeType)
            {
                //1 block adj
                case (AutoShapeType)227:
                case (AutoShapeType)228:
                    // Key names are not uniform: this group fills "adj1" while the next groups
                    // fill "adj". Code reading the result must ask for the exact key used for that
                    // shape; for example, looking up "adj" for type 227 finds no entry.
                    defaultValues.Add("adj1", 50000f);
                    break;

                case AutoShapeType.RoundedRectangle:
                case AutoShapeType.FoldedCorner:
                case AutoShapeType.DoubleBracket:
                case AutoShapeType.Plaque:
                case (AutoShapeType)151:
                case (AutoShapeType)155:
                    // Dictionary.Add throws on a duplicate key, so a case body must never add the
                    // same name twice. Each body here adds distinct names.
                    defaultValues.Add("adj", 16667f);
                    break;

                case AutoShapeType.IsoscelesTriangle:
                case AutoShapeType.Moon:
                case AutoShapeType.Pentagon:
                case AutoShapeType.Chevron:
                case (AutoShapeType)141:
                    // These shapes get only the single key "adj" at 50000, the same number the
                    // first group stores under "adj1".
                    defaultValues.Add("adj", 50000f);
                    break;
                //2 block adj
                case (AutoShapeType)152:
                case (AutoShapeType)153:
                case (AutoShapeType)156:
                    defaultValues.Add("adj1", 16667f);
                    // Zero is stored as a real entry rather than left out, so a lookup of "adj2"
                    // for these types finds the key with value 0.
                    defaultValues.Add("adj2", 0f);
                    break;
                case (AutoShapeType)157:
                    // Type 157 holds the same two numbers as 152, 153 and 156 but with the keys
                    // swapped: "adj2" gets 16667 and "adj1" gets 0. The order of the two Add calls
                    // has no effect on lookups by key.
                    defaultValues.Add("adj2", 16667f);
                    defaultValues.Add("adj1", 0f);
                    break;
                case (AutoShapeType)154:
                    defaultValues.Add("adj1", 16667f);
                    defaultValues.Add("adj2", 16667f);
                    break;

                // Parallelogram and Trapezoid share the value 25000 under "adj", the same entry
                // that Cross, Can, Cube, Donut and Sun receive further down.
                case AutoShapeType.Parallelogram:
                case AutoShapeType.Trapezoid:
                    defaultValues.Add("adj", 25000f);
                    break;

                case AutoShapeType.RegularPentagon:
                    // Only "hf" and "vf" are set for this type, with no "adj" entry. Star5Point
                    // later repeats the same pair, 105146 and 110557, next to an "adj" value.
                    defaultValues.Add("hf", 105146f);
                    defaultValues.Add("vf", 110557f);
                    break;

                case AutoShapeType.Hexagon:
                    defaultValues.Add("adj", 25000f);
                    // Hexagon mixes an "adj" value with a single "vf", while type 145 just below
                    // has "hf" and "vf" but no "adj".
                    defaultValues.Add("vf", 115470f);
                    break;

                case (AutoShapeType)145:
                    defaultValues.Add("hf", 102572f);
                    defaultValues.Add("vf", 105210f);
                    break;

                case AutoShapeType.Octagon:
                    defaultValues.Add("adj", 29289f);
                    break;

                case (AutoShapeType)144:
                    defaultValues.Add("vf", 105146f);
                    break;

                case (AutoShapeType)142:
                    defaultValues.Add("adj1", 0f);
                    defaultValues.Add("adj2", 270f);
                    break;

                case (AutoShapeType)161:
                    defaultValues.Add("adj1", 45f);
                    defaultValues.Add("adj2", 270f);
                    break;

                case (AutoShapeType)160:
                    defaultValues.Add("adj", 100000f);
                    break;

                case (AutoShapeType)158:
                    defaultValues.Add("adj1", 12500f);
                    break;

                case (AutoShapeType)159:
                    defaultValues.Add("adj1", 33333f);
                    defaultValues.Add("adj2", 33333f);
                    break;

                case AutoShapeType.RightArrow:
                case AutoShapeType.LeftArrow:
                case AutoShapeType.UpArrow:
                case AutoShapeType.DownArrow:
                case AutoShapeType.LeftRightArrow:
                case AutoShapeType.UpDownArrow:
                case AutoShapeType.StripedRightArrow:
                case AutoShapeType.NotchedRightArrow:
                case (AutoShapeType)162:
                    // Each arrow type in this list, including numeric 162, gets the same two
                    // entries, so changing a value here changes it for all nine types.
                    defaultValues.Add("adj1", 50000f);
                    defaultValues.Add("adj2", 50000f);
                    break;

                case AutoShapeType.Cross:
                case AutoShapeType.Can:
                case AutoShapeType.Cube:
                case AutoShapeType.Donut:
                case AutoShapeType.Sun:
                    defaultValues.Add("adj", 25000f);
                    break;

                case AutoShapeType.Bevel:
                case AutoShapeType.Star4Point:
                case AutoShapeType.VerticalScroll:
                case AutoShapeType.HorizontalScroll:
                    defaultValues.Add("adj", 12500f);
                    break;

                case AutoShapeType.NoSymbol:
                    defaultValues.Add("adj", 18750f);
                    break;

                case AutoShapeType.BlockArc:
                    // 1.08e+07f is the float 10800000, which a float holds exactly because it is
                    // below 2^24 (16777216). 1.62e+07f for Arc (16200000) and 6.6e+06f for type
                    // 168 (6600000) are exact for the same reason, so none of these defaults
                    // carries rounding error.
                    defaultValues.Add("adj1", 1.08e+07f);
                    defaultValues.Add("adj2", 0f);
                    defaultValues.Add("adj3", 25000f);
                    break;

                case AutoShapeType.SmileyFace:
                    defaultValues.Add("adj", 4653f);
                    break;

                case AutoShapeType.Arc:
                    defaultValues.Add("adj1", 1.62e+07f);
                    defaultValues.Add("adj2", 0f);
                    break;

                // The brackets and DoubleBrace store 8333 under "adj", while LeftBrace and
                // RightBrace just below store the same 8333 under "adj1" and add "adj2".
                case AutoShapeType.DoubleBrace:
                case AutoShapeType.LeftBracket:
                case AutoShapeType.RightBracket:
                    defaultValues.Add("adj", 8333f);
                    break;

                case AutoShapeType.LeftBrace:
                case AutoShapeType.RightBrace:
                    defaultValues.Add("adj1", 8333f);
                    defaultValues.Add("adj2", 50000f);
                    break;

                // QuadArrow and LeftRightUpArrow get three equal entries of 22500; only the key
                // names tell them apart.
                case AutoShapeType.QuadArrow:
                case AutoShapeType.LeftRightUpArrow:
                    defaultValues.Add("adj1", 22500f);
                    defaultValues.Add("adj2", 22500f);
                    defaultValues.Add("adj3", 22500f);
                    break;


                case AutoShapeType.BentArrow:
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 25000f);
                    defaultValues.Add("adj3", 25000f);
                    defaultValues.Add("adj4", 43750f);
                    break;

                case AutoShapeType.UTurnArrow:
                    // UTurnArrow repeats BentArrow's four entries exactly and adds a fifth, "adj5"
                    // at 75000.
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 25000f);
                    defaultValues.Add("adj3", 25000f);
                    defaultValues.Add("adj4", 43750f);
                    defaultValues.Add("adj5", 75000f);
                    break;

                case AutoShapeType.LeftUpArrow:
                case AutoShapeType.BentUpArrow:
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 25000f);
                    defaultValues.Add("adj3", 25000f);
                    break;

                case AutoShapeType.CurvedRightArrow:
                case AutoShapeType.CurvedLeftArrow:
                case AutoShapeType.CurvedUpArrow:
                case AutoShapeType.CurvedDownArrow:
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 50000f);
                    defaultValues.Add("adj3", 25000f);
                    break;

                case AutoShapeType.RightArrowCallout:
                case AutoShapeType.LeftArrowCallout:
                case AutoShapeType.UpArrowCallout:
                case AutoShapeType.DownArrowCallout:
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 25000f);
                    defaultValues.Add("adj3", 25000f);
                    defaultValues.Add("adj4", 64977f);
                    break;

                case AutoShapeType.LeftRightArrowCallout:
                case AutoShapeType.UpDownArrowCallout:
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 25000f);
                    defaultValues.Add("adj3", 25000f);
                    defaultValues.Add("adj4", 48123f);
                    break;

                case AutoShapeType.QuadArrowCallout:
                    // QuadArrowCallout uses 18515 for its first three keys instead of 25000, but
                    // shares the "adj4" value 48123 with LeftRightArrowCallout and
                    // UpDownArrowCallout.
                    defaultValues.Add("adj1", 18515f);
                    defaultValues.Add("adj2", 18515f);
                    defaultValues.Add("adj3", 18515f);
                    defaultValues.Add("adj4", 48123f);
                    break;

                case AutoShapeType.CircularArrow:
                    defaultValues.Add("adj1", 12500f);
                    // CircularArrow mixes values of very different size, 19, 341 and 180, beside
                    // two entries of 12500 in the same float dictionary. Nothing here rescales
                    // them, so each key's value is passed back exactly as written.
                    defaultValues.Add("adj2", 19f);
                    defaultValues.Add("adj3", 341f);
                    defaultValues.Add("adj4", 180f);
                    defaultValues.Add("adj5", 12500f);
                    break;

                case (AutoShapeType)163:
                case (AutoShapeType)164:
                case (AutoShapeType)165:
                    // Types 163 to 165 get only "adj1" at 23520. Types 166 to 168 start from the
                    // same 23520 and add one or two more keys.
                    defaultValues.Add("adj1", 23520f);
                    break;

                case (AutoShapeType)166:
                    defaultValues.Add("adj1", 23520f);
                    defaultValues.Add("adj2", 5880f);
                    defaultValues.Add("adj3", 11760f);
                    break;

                case (AutoShapeType)167:
                    defaultValues.Add("adj1", 23520f);
                    defaultValues.Add("adj2", 11760f);
                    break;

                case (AutoShapeType)168:
                    defaultValues.Add("adj1", 23520f);
                    defaultValues.Add("adj2", 6.6e+06f);
                    defaultValues.Add("adj3", 11760f);
                    break;

                //3 block adj
                case AutoShapeType.Star5Point:
                    // Star5Point is the one star type given all three kinds of key, "adj", "hf"
                    // and "vf". Types 147 and 149 get two, and the Star8Point group gets only
                    // "adj".
                    defaultValues.Add("adj", 19098f);
                    defaultValues.Add("hf", 105146f);
                    defaultValues.Add("vf", 110557f);
                    break;

                case (AutoShapeType)147:
                    defaultValues.Add("adj", 28868f);
                    defaultValues.Add("hf", 115470f);
                    break;

                case (AutoShapeType)148:
                    defaultValues.Add("adj", 34601f);
                    defaultValues.Add("hf", 102572f);
                    defaultValues.Add("vf", 105210f);
                    break;

                case AutoShapeType.Star8Point:
                case AutoShapeType.Star16Point:
                case AutoShapeType.Star24Point:
                case AutoShapeType.Star32Point:
                case (AutoShapeType)150:
                    defaultValues.Add("adj", 37500f);
                    break;

                case (AutoShapeType)149:
                    defaultValues.Add("adj", 42533f);
                    defaultValues.Add("hf", 105146f);
                    break;

                case AutoShapeType.UpRibbon:
                case AutoShapeType.DownRibbon:
                    defaultValues.Add("adj1", 16667f);
                    defaultValues.Add("adj2", 50000f);
                    break;

                case AutoShapeType.CurvedUpRibbon:
                case AutoShapeType.CurvedDownRibbon:
                    defaultValues.Add("adj1", 25000f);
                    defaultValues.Add("adj2", 50000f);
                    defaultValues.Add("adj3", 12500f);
                    break;

                case AutoShapeType.Wave:
                    // DoubleWave's "adj1" of 6250 is half of Wave's 12500. Both store "adj2" as an
                    // explicit 0, so that key is present for both.
                    defaultValues.Add("adj1", 12500f);
                    defaultValues.Add("adj2", 0f);
                    break;

                case AutoShapeType.DoubleWave:
                    defaultValues.Add("adj1", 6250f);
                    defaultValues.Add("adj2", 0f);    
                    break;

                case AutoShapeType.RectangularCallout:
                case AutoShapeType.OvalCallout:
                case AutoShapeType.CloudCallout:
                    // Negative defaults are allowed. These callouts start with "adj1" at -20833,
                    // and the numeric groups below carry several negative entries, so code using
                    // these values cannot assume they are non-negative.
                    defaultValues.Add("adj1", -20833f);
                    defaultValues.Add("adj2", 62500f);
                    break;

                case AutoShapeType.RoundedRectangularCallout:
                    // RoundedRectangularCallout repeats the previous group's two entries and adds
                    // "adj3".
                    defaultValues.Add("adj1", -20833f);
                    defaultValues.Add("adj2", 62500f);
                    defaultValues.Add("adj3", 16667f);
                    break;

                case (AutoShapeType)109:
                case (AutoShapeType)113:
                case (AutoShapeType)114:
                case (AutoShapeType)122:
                    // This group and the two after it all begin with "adj1" 18750 and "adj2"
                    // -8333. They then diverge, with four, six and eight entries in turn.
                    defaultValues.Add("adj1", 18750f);
                    defaultValues.Add("adj2", -8333f);
                    defaultValues.Add("adj3", 112500f);
                    defaultValues.Add("adj4", -38333f);
                    break;

                case (AutoShapeType)111:
                case (AutoShapeType)115:
                case (AutoShapeType)119:
                case (AutoShapeType)123:
                    // This group and the next share their first four entries and differ from
                    // "adj5" on. The next group adds "adj7" and "adj8", for eight entries, the
                    // most that any case here returns.
                    defaultValues.Add("adj1", 18750f);
                    defaultValues.Add("adj2", -8333f);
                    defaultValues.Add("adj3", 18750f);
                    defaultValues.Add("adj4", -16667f);
                    defaultValues.Add("adj5", 112500f);
                    defaultValues.Add("adj6", -46667f);
                    break;

                case (AutoShapeType)112:
                case (AutoShapeType)116:
                case (AutoShapeType)120:
                case (AutoShapeType)124:
                    defaultValues.Add("adj1", 18750f);
                    defaultValues.Add("adj2", -8333f);
                    defaultValues.Add("adj3", 18750f);
                    defaultValues.Add("adj4", -16667f);
                    defaultValues.Add("adj5", 100000f);
                    defaultValues.Add("adj6", -16667f);
                    defaultValues.Add("adj7", 112963f);
                    defaultValues.Add("adj8", -8333f);
                    break;

                // These types add nothing and break out, so they return the empty dictionary just
                // as an unlisted type would. Listing them gives the same result as leaving them
                // out.
                case AutoShapeType.Diamond:
                case AutoShapeType.RightTriangle:
                case AutoShapeType.Oval:
                case AutoShapeType.Heart:
                case AutoShapeType.LightningBolt:
                case AutoShapeType.FlowChartProcess:
                case AutoShapeType.FlowChartAlternateProcess:
                case AutoShapeType.FlowChartDecision:
                case AutoShapeType.FlowChartData:
                case AutoShapeType.FlowChartPredefinedProcess:
                case AutoShapeType.FlowChartInternalStorage:
                case AutoShapeType.FlowChartDocument:
                case AutoShapeType.FlowChartMultiDocument:
                case AutoShapeType.FlowChartTerminator:
                case AutoShapeType.FlowChartPreparation:
                case AutoShapeType.FlowChartManualInput:
                case AutoShapeType.FlowChartManualOperation:
                case AutoShapeType.FlowChartConnector:
                case AutoShapeType.FlowChartOffPageConnector:
                case AutoShapeType.FlowChartCard:
                case AutoShapeType.FlowChartPunchedTape:
                case AutoShapeType.FlowChartSummingJunction:
                case AutoShapeType.FlowChartOr:
                case AutoShapeType.FlowChartCollate:
                case AutoShapeType.FlowChartSort:
                case AutoShapeType.FlowChartExtract:
                case AutoShapeType.FlowChartMerge:
                case AutoShapeType.FlowChartStoredData:
                case AutoShapeType.FlowChartDelay:
                case AutoShapeType.FlowChartSequentialAccessStorage:
                case AutoShapeType.FlowChartMagneticDisk:
                case AutoShapeType.FlowChartDirectAccessStorage:
                case AutoShapeType.FlowChartDisplay:
                case AutoShapeType.Explosion1:
                case AutoShapeType.Explosion2:
                case (AutoShapeType)110:
                case (AutoShapeType)117:
                case (AutoShapeType)118:
                case (AutoShapeType)121:
                case (AutoShapeType)125:
                case (AutoShapeType)126:
                case (AutoShapeType)127:
                case (AutoShapeType)128:
                case (AutoShapeType)129:
                case (AutoShapeType)130:
                case (AutoShapeType)131:
                case (AutoShapeType)132:
                case (AutoShapeType)133:
                case (AutoShapeType)134:
                case (AutoShapeType)135:
                case (AutoShapeType)136:
                case (AutoShapeType)137:
                case (AutoShapeType)138:
                case (AutoShapeType)139:
                case (AutoShapeType)140:
                case (AutoShapeType)143:
                case (AutoShapeType)146:
                    break;
            }
            // The result is never null. Callers check its Count or test for a key before reading,
            // since many shape types return no entries.
            return defaultValues;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        internal void Close()
        {
            // The null check makes a second call to Close do nothing, because the first call sets
            // the field to null.
            if (_shapeGuide != null)
            {
                // Clear runs before the field is set to null. After Close, any code that reads
                // _shapeGuide finds null.
                _shapeGuide.Clear();
                _shapeGuide = null;
            }
        }

        #endregion

    }
}

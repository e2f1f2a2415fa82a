/*
 * Defines the string keys used to read and write inspection profile settings. They cover profile
 * identity and kind, fiber and sensitivity options, zone definitions, per-zone dirt, chip, defect
 * and scratch limits, color, core saturation and exclusion zone bounds. Because these are const
 * fields, their values are compiled into each caller. Changing a value needs every dependent
 * assembly rebuilt, or old and new key strings will disagree. Apart from the two keys noted below,
 * each value is the same lowercase text as its constant name.
 */
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.SmartClassFiber
{
    public class ProfileKeys 
    {
		public const string profilename						= "profilename";
		public const string profilekind							= "profilekind";
		public const string finddarkscratches					= "finddarkscratches";
		public const string findscratches						= "findscratches";
		public const string fiberkind							= "fiberkind";

		public const string corediam							= "corediam";
		public const string claddingdirtsensitivity				= "claddingdirtsensitivity";
		public const string claddingchipsensitivity				= "claddingchipsensitivity";
		public const string ferruledirtsensitivity				= "ferruledirtsensitivity";
		public const string scratchsensitivity					= "scratchsensitivity";
		public const string maximumscratches					= "maximumscratches";
		public const string claddingdiam						= "claddingdiam";

		/// <summary>
		/// zon and zones are separate keys with different values, so matching one never picks up
		/// the other.
		/// </summary>
		public const string zon									= "zon";
		public const string zones								                = "zones";
		public const string name								= "name";
		public const string active								= "active";
		public const string id									= "id";
		public const string od									= "od";
		public const string maxdirtdiam							= "maxdirtdiam";

		public const string maxdirtarea							= "maxdirtarea";
		public const string mindirtdiam							= "mindirtdiam";
		public const string mindirtarea							= "mindirtarea";
		public const string maxsumdirtdiam						= "maxsumdirtdiam";
		public const string maxsumdirtarea						= "maxsumdirtarea";
		public const string maxnumdirt							= "maxnumdirt";

		public const string maxchipextent						= "maxchipextent";
		public const string maxchipdiam							= "maxchipdiam";
		public const string maxchiparea							= "maxchiparea";
		public const string minchiparea							= "minchiparea";
		public const string minchipdiam							= "minchipdiam";
		public const string minchipextent						= "minchipextent";
		public const string maxsumchipextent					= "maxsumchipextent";
		public const string maxsumchiparea						= "maxsumchiparea";
		public const string maxsumchipdiam						= "maxsumchipdiam";
		public const string maxnumchip							= "maxnumchip";

        public const string maxdefectdiam                       = "maxdefectdiam";
        public const string mindefectdiam                       = "mindefectdiam";
        public const string maxsumdefectarea                    = "maxsumdefectarea";
        public const string maxnumdefect                        = "maxnumdefect";

		public const string minscratchwidth						= "minscratchwidth";
		public const string maxnumscratch						= "maxnumscratch";
		public const string maxscratchwidth						= "maxscratchwidth";
		public const string fcprometadata						= "fcprometadata";
		/// <summary>
		/// Unlike the other keys, this value starts with '#' and does not spell the constant name.
		/// </summary>
		public const string stop                                = "#stop";            

        public const string color                               = "color";
        /// <summary>
        /// The constant name ends in "percent" but its value does not; stored data uses
        /// "maxcoresaturation".
        /// </summary>
        public const string maxcoresaturationpercent            = "maxcoresaturation";

        public const string hasexclusionzone                    = "hasexclusionzone";
        public const string exclusionid                         = "exclusionid";
        public const string exclusionod                         = "exclusionod";

    }
}

/*
 * Holds Base64 image text for focus bar pieces, named for four colors and a background, so report
 * JSON can embed them inline instead of loading image files at run time.
 */
namespace EVTARA.FIT.FiberChek.Reports.Inspection
{
    /// <summary>
    /// Base64 encoded images for embedding in JSON data
    /// </summary>
    public static class Base64ImageStrings
    {
        /// <summary>
        /// These are const fields, so their text is copied into each assembly that reads them at
        /// build time; changing one means rebuilding those assemblies too.
        /// </summary>
        public const string FocusBarRed = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY/gxcSJW/NlAFRMbqAIAKbwUTQt+HmAAAAAASUVORK5CYII=";
        public const string FocusBarYellow = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAYAAACji9dXAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsIAAA7CARUoSoAAAAAbSURBVBhXY/j/fsJ/JgYgwEYw/H+kikuWgQEAHs4Gl/qjrDIAAAAASUVORK5CYII=";
        public const string FocusBarGreen = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY5jwdgJWbHVfFxPf1wUAF0QT85j9k+EAAAAASUVORK5CYII=";
        public const string FocusBarBlue = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY5g4/wlWbOB1EBN7HQQAFG4T2ysqMKUAAAAASUVORK5CYII=";
        public const string FocusBarBackground = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY3j27BlWfO/ePUx87x4AAd0fyejUhQkAAAAASUVORK5CYII=";
    }
}

/*
 * Holds a process-wide flag that the debug page toggles; it starts false.
 */
namespace CalroVio.NewPages {
    internal class DebugConfig {
        public static bool ShowScannerAnnotation { get; set; }
    }
}

/*
 * The hand-history formats the native module can write. config.cfg stores the number, which the
 * module reads, and MainWindow's format list shows them in this order, 0 to 4.
 */
namespace Common
{
    public enum OutputFormat
    {
        APT_OUTPUT_POKERSTARS,
        APT_OUTPUT_H2NAPI,
        APT_OUTPUT_OHH,
        APT_OUTPUT_888,
        APT_OUTPUT_WINAMAX
    }
}

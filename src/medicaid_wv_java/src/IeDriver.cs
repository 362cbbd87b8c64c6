namespace WebEcs
{
    /* Internet Explorer automation driver; the Medicaid WV agent drives IE through WebDriver instead */
    public class IeDriver
    {
    }
}

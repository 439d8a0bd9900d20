/*
 * A plain pair of message text and jobID, with no table attributes.
 */
namespace FW_Android.Klasy.Baza
{
    public class jobsMobileAlerts
    {
        public string message { get; set; }
        public int jobID { get; set; }
    }
}

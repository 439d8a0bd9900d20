/*
 * Pairs a menu label with an int image resource value.
 */
namespace FW_Android.Klasy
{
    public class SideMenuClass
    {
        public string itemName { get; set; }
        public int imageResource { get; set; }
    }
}

/*
 * Login request body holding the login and haslo strings as properties.
 */
namespace FW_Android.Klasy.API
{
    public class Logowanie
    {
        public string login { get; set; }
        public string haslo { get; set; }


    }
}

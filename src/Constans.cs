namespace FW_Android
{
    /// <summary>
    /// The app's settings: where the office server and the blob storage are, the bundled
    /// database's file name and the company's pictures.
    /// </summary>
    public static class Constans
    {
        public static string APIAddress = "http://127.0.0.1:5080/";
        public static string storageAddress = "UseDevelopmentStorage=true";
        public const string DBFileName = "baza.db";
        public static int logoBar = Resource.Drawable.logo_bar;
        public static int favIco = Resource.Drawable.fav_ico;
        public static int loginBack = Resource.Drawable.login_back;
        public static int splashLogo = Resource.Drawable.splash_logo;
    }
}

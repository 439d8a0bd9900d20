namespace FW_Android.Klasy
{
    /// <summary>
    /// The event a WorkTime row records (WorkTime.status).
    /// </summary>
    public enum StatusPraca
    {
        poczatekDnia = 0,
        poczatekPrzerwy = 1,
        koniecPrzerwy = 2,
        koniecDnia = 3
    }
}

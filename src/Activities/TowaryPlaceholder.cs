// Placeholder until the products screens come in (issue 9): Podsumowanie.FabTowar_Click names
// these two activities, and the summary must compile before they exist. Delete this file (and
// its Compile line in FW_Android.csproj) when the real TowaryDodaneStorage and Towarydodane
// are built.
namespace FW_Android.Activities
{
    public class TowaryDodaneStorage : AndroidX.AppCompat.App.AppCompatActivity { }
    public class Towarydodane : AndroidX.AppCompat.App.AppCompatActivity { }
}

namespace FW_Android.Klasy.ClassHelpers
{
    /// <summary>
    /// The kind of document a job is closed with (Zlecenia.typDokumentu; 0 = none).
    /// </summary>
    public enum EdycjaPrzyjecieWZ_typDokumentu
    {
        paragon = 1,
        dokKsiegowy = 2,
        awizo = 3,
        listGwarancyjny = 4,
        umowaServisowa = 5,
        przekazanieNieruchomosci = 6,
        magazyn = 7,
        PZ = 8,
        WZ = 9,
        RW = 10
    }

    /// <summary>
    /// How the value of a job's lines is counted (Zlecenia.sposobnaliczaniaWartosci).
    /// </summary>
    public enum EdycjaPrzyjecieWZ_sposobNaliczaniaWartosci
    {
        CenaNetto = 0,
        CenaBrutto = 1
    }

    /// <summary>
    /// The job's kind of document as the closing reads it: one flag per kind.
    /// </summary>
    public class TypDokumentu
    {
        public bool paragon, dokKsiegowy, awizo, listGwarancyjny, umowaServisowa, przekazanieNieruchomosci, magazyn;

        public TypDokumentu(int typDokumentu)
        {
            var typ = (EdycjaPrzyjecieWZ_typDokumentu)typDokumentu;
            paragon = typ == EdycjaPrzyjecieWZ_typDokumentu.paragon;
            dokKsiegowy = typ == EdycjaPrzyjecieWZ_typDokumentu.dokKsiegowy;
            awizo = typ == EdycjaPrzyjecieWZ_typDokumentu.awizo;
            listGwarancyjny = typ == EdycjaPrzyjecieWZ_typDokumentu.listGwarancyjny;
            umowaServisowa = typ == EdycjaPrzyjecieWZ_typDokumentu.umowaServisowa;
            przekazanieNieruchomosci = typ == EdycjaPrzyjecieWZ_typDokumentu.przekazanieNieruchomosci;
            magazyn = typ == EdycjaPrzyjecieWZ_typDokumentu.magazyn;
        }
    }
}

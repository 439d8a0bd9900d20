using System;
using System.Collections.Generic;

/// <summary>
/// Obiekt używany przez API do tworzenia nowego zlecenia
/// </summary>
namespace FW_Android.Klasy.API
{
    /// <summary>
    /// Request body for creating a job from the device. IDs left at 0 mean no value was set.
    /// </summary>
    public class AddNewJob
    {
        public string nazwaKlienta { get; set; }
        public string ulica { get; set; }
        public string miasto { get; set; }
        public string kod { get; set; }
        public string telefon { get; set; }
        public string osoba { get; set; }
        public string opis { get; set; }
        public int serwisantID { get; set; }
        public int klientID { get; set; }
        public int firmaID { get; set; }
        /// <summary>
        /// Sent as a DateTime. The JSON date format comes from the serializer settings.
        /// </summary>
        public DateTime data { get; set; }
        public int jobTypeID { get; set; }
        public int lokalizacjaID { get; set; }
        public int deviceID { get; set; }
    }

    /// <summary>
    /// Obiekt używany przez API do tworzenia listy urządzeń do nowego zlecenia
    /// </summary>
    public class maszynyLista
    {
        public int urzadzenieID { get; set; }
        public string nazwa { get; set; }
        public List<polaMaszyny> pola { get; set; }
    }
    /// <summary>
    /// Obiekt używany przez API do tworzenia listy wartości pól do nowego zlecenia
    /// </summary>
    public class polaMaszyny
    {
        public string nazwa { get; set; }
        public string wartosc { get; set; }
    }

    /// <summary>
    /// Adds workers to a job. A null or empty workersID list adds no one.
    /// </summary>
    public class AddWorkersToJobAPI
    {
        public int zlecenieID { get; set; }
        public List<int> workersID { get; set; }
    }
}

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// The run that the user started.
    /// </summary>
    public enum ERodzajOperacji
    {
        Import = 0,
        Aktualizacja,
        AktualizacjaIImport
    }

    /// <summary>
    /// What is being done to the current product: it is being added, or an existing one updated.
    /// </summary>
    public enum ERodzajDokonywanejOperacji
    {
        Dodanie = 0,
        Aktualizacja
    }

    /// <summary>
    /// The outcome of one row, shown in the report. Dodano is what a result keeps when nothing
    /// else is set.
    /// </summary>
    public enum EStatusOperacji
    {
        Dodano = 0,
        Zaktualizowano,
        Usunieto,
        Blad
    }

    /// <summary>
    /// The field by which an existing product is recognised (the texts of rozpoznajCombo).
    /// </summary>
    public enum EKluczWyszukiwania
    {
        Symbol,
        KodKreskowy,
        Nazwa,
        SymbolProducenta,
        NazwaUProducenta,
        SymbolDostawcy,
        NazwaUDostawcy,
        SymbolUProdDost,
        NazwaUProdDost,
        Opis,
        Uwagi,
        PLU,
        PW1,
        PW2,
        PW3,
        PW4,
        PW5,
        PW6,
        PW7,
        PW8,
        PW,
        Dowolne
    }
}

/// <summary>
/// The names are the CSV column headers and the folder names under Resources/Localization.
/// </summary>
public enum Language {
    EN,
    BRPT,
    CN,
    DE,
    ES,
    FR,
    IT,
    KO,
    NL,
    RU,
    TC,
    TR
}

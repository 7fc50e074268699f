/// <summary>
/// UI language values; none is 0, so an unset field holds none.
/// </summary>
public enum CyreDorUILang {
    none, en, enGB, enAU, de, deAT, fr, it, pt, ptBR, es, esMX, ru, uk, tr, ja, ko, zh, zhTW, id, ms, msMY
}

/*
 * Pairs a language designator with a BSR string as one custom tag entry.
 */
using JalreLor;

public struct CustomTagV3
{
    public LanguageDesignator Language;
    public BSR.String         Text;
}

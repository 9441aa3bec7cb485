/// <summary>
/// Constants for translation file text: a dashed separator line and a block title prefix.
/// </summary>
static class TranslationFileElements
{
    #region Fields

    public const string MAJOR_SPLIT = "------------------------------------------------------------";
    public const string BLOCK_TITLE = "## ";

    #endregion
}

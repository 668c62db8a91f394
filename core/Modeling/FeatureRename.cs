/*
 * Builds the feature_rename reply, which tells the client the new name lasts only until the
 * document is reopened.
 */
namespace Kompas.Mcp.Core.Modeling;

/// <summary>Ответ инструмента feature_rename.</summary>
public static class FeatureRename
{
    public static string SuccessText(FeatureRenameResult result) =>
        $"Узел «{result.OldName}» переименован в «{result.NewName}». "
        + "Имя действует до конца сессии: после сохранения и переоткрытия вернётся прежнее.";
}

/*
 * Holds one editable text value, starting as an empty string.
 */
namespace AtcTrainer.Web.Client.Shared.Editor;

public sealed class AliasFormModel
{
    public string Value { get; set; } = "";
}

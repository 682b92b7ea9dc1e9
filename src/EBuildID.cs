/// <summary>
/// The editions that BuildID.Get tells apart by app type; ERROR_NOT_SET is an app type it does not
/// know.
/// </summary>
public enum EBuildID
{
    ERROR_NOT_SET,
    ZP3050W,
    ZP60,
    UNIVERSAL,
    ZP30Y,
    ZP30J
}

namespace Game.UI.UICommon
{
    /// <summary>
    /// An object of the game's UI.
    /// </summary>
    public interface IXUIObject
    {
    }
}

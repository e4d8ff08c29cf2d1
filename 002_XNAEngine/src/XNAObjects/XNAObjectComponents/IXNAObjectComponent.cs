namespace XNAEngine.XNAObjects.XNAObjectComponents
{
    /// <summary>
    /// Marks the capability interfaces an object can implement.
    /// </summary>
    interface IXNAObjectComponent
    {
    }
}

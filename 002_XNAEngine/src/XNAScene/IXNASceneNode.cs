namespace XNAEngine.XNAScene
{
    /// <summary>
    /// Handle to an object placed in a scene, as AddObject returns it.
    /// </summary>
    public interface IXNASceneNode
    {
    }
}

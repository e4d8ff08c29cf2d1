using System.Collections.Generic;

namespace XNAEngine.XNACameras
{
    /// <summary>
    /// Cameras by name; the active one is what the scene, input and states look through.
    /// </summary>
    public class XNACameraManager
    {
        private static Dictionary<string, XNACamera> m_cameras = new Dictionary<string, XNACamera>();
        private static XNACamera m_activeCamera = null;

        public static XNACamera ActiveCamera
        {
            get { return m_activeCamera; }
        }

        /// <summary>
        /// A camera added under a name already used replaces the old one.
        /// </summary>
        public static void AddCamera(XNACamera camera, string sName)
        {
            m_cameras[sName] = camera;
        }

        /// <summary>
        /// Null for a name never added.
        /// </summary>
        public static XNACamera GetCamera(string sName)
        {
            XNACamera camera;
            m_cameras.TryGetValue(sName, out camera);
            return camera;
        }

        public static void SetActiveCamera(string sName)
        {
            m_activeCamera = GetCamera(sName);
        }
    }
}

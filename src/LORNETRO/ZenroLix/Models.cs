using UnityEngine;

namespace LORNETRO.ZenroLix
{
    internal static class Models
    {
        static GameObject _root;

        /// <summary>An inactive root, kept across scenes, that holds the templates out of the world.</summary>
        public static Transform Root
        {
            get
            {
                if (_root == null)
                {
                    _root = new GameObject("ZenroLix_Templates");
                    _root.SetActive(false);
                    Object.DontDestroyOnLoad(_root);
                }
                return _root.transform;
            }
        }
    }
}

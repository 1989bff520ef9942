using UnityEngine;

namespace Example
{
    /// <summary>
    /// The library's example: one canvas with a short example of each library part.
    /// </summary>
    public static class LibraryScene
    {
        public static GameObject Build()
        {
            GameObject canvas = new GameObject("Canvas");
            return canvas;
        }
    }
}

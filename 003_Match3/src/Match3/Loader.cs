/*
 * Instantiates the assigned manager prefab on Awake only while no PuzzleMatchManager instance
 * exists.
 */
using UnityEngine;

namespace Match3
{
    public class Loader : MonoBehaviour
    {
        public PuzzleMatchManager gameManager;

        private void Awake()
        {
            if (PuzzleMatchManager.instance == null)
                Instantiate(gameManager);
        }
    }
}

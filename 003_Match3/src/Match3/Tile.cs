using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A piece in one board cell, on a pooled prefab. The board sets board, x and y when it places
    /// it; Explode names the other tiles its blast reaches, OnTapped answers a tap, and each kind
    /// plays its own explosion effect and counts itself in the game state.
    /// </summary>
    public abstract class Tile : MonoBehaviour
    {
        [HideInInspector]
        public GameBoard board;
        [HideInInspector]
        public int x;
        [HideInInspector]
        public int y;

        /// <summary>
        /// An explosion removes a destructable tile from the board; any other tile stays and only
        /// the overlays of its cell are hit.
        /// </summary>
        public bool destructable = true;

        private Color initialColor = Color.white;

        private void Awake()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                initialColor = spriteRenderer.color;
            }

            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }

        /// <summary>
        /// Booster mode and tutorial focus dim tiles and turn off their collider and animator; a
        /// tile that left the board that way gets its prefab state back when it is handed out again.
        /// </summary>
        private void OnEnable()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.color = initialColor;
            }

            var boxCollider = GetComponent<BoxCollider2D>();
            if (boxCollider != null)
            {
                boxCollider.enabled = true;
            }

            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = true;
            }
        }

        /// <summary>
        /// Returns the other tiles this tile's blast reaches; the board explodes them in turn. A
        /// tile that is no longer on the board reaches nothing.
        /// </summary>
        public abstract List<GameObject> Explode();

        /// <summary>
        /// Plain tiles do nothing on a tap; special candies hand the tiles of their blast to
        /// onResolved, which fires them.
        /// </summary>
        public virtual void OnTapped(GameBoard board, Action<List<GameObject>> onResolved)
        {
        }

        /// <summary>
        /// Special blocks and collectables get their effects from the board when they are removed,
        /// so by default a tile plays none here.
        /// </summary>
        public virtual void ShowExplosionFx(FxPool fxPool)
        {
        }

        /// <summary>
        /// Counts this tile as collected. Tiles that no goal counts leave the state as it is.
        /// </summary>
        public virtual void UpdateGameState(GameState state)
        {
        }

        /// <summary>
        /// The cell this tile holds in the board's list right now. During a fall the list already
        /// has the new cell while x and y still hold the old one.
        /// </summary>
        protected bool TryGetCell(out int col, out int row)
        {
            col = -1;
            row = -1;
            if (board == null || board.Tiles == null)
            {
                return false;
            }

            int index = board.Tiles.IndexOf(gameObject);
            if (index == -1)
            {
                return false;
            }

            col = index % board.level.width;
            row = index / board.level.width;
            return true;
        }

        /// <summary>
        /// Adds the tile at (col, row) unless it is off the board, empty, this tile, or turned off
        /// (a mock explosion turns the exploding tile off).
        /// </summary>
        protected void AddTileAt(List<GameObject> result, int col, int row)
        {
            GameObject tile = board.GetTile(col, row);
            if (tile != null && tile != gameObject && tile.activeSelf)
            {
                result.Add(tile);
            }
        }

        /// <summary>
        /// Gives the caller the preview of this tile's whole blast, this tile included.
        /// </summary>
        protected void ResolveBlast(GameBoard board, Action<List<GameObject>> onResolved)
        {
            List<GameObject> blast = board.MockExplodeTile(gameObject);
            if (onResolved != null)
            {
                onResolved(blast);
            }
        }

        protected static GameObject PlayFx(ObjectPool pool, Vector3 position)
        {
            GameObject fx = pool.GetObject();
            fx.transform.position = position;

            foreach (var particles in fx.GetComponentsInChildren<ParticleSystem>())
            {
                particles.Play();
            }

            return fx;
        }
    }
}

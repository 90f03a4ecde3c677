using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A blocker that fills a cell: it cannot be moved or swapped and is broken by matches and
    /// blasts next to it. Unbreakable blocks are never destructable.
    /// </summary>
    public class SpecialBlock : Tile
    {
        public SpecialBlockType type;

        protected override void OnAwake()
        {
            if (GetBlockType() == SpecialBlockType.Unbreakable)
            {
                destructable = false;
            }
        }

        public virtual SpecialBlockType GetBlockType()
        {
            return type;
        }

        public virtual void PlayDestroyedAudio()
        {
            switch (GetBlockType())
            {
                case SpecialBlockType.Marshmallow:
                    Singleton<AudioManager>.Instance.Events.gameplaySFX.bandaidDestroy.Play();
                    break;

                case SpecialBlockType.Chocolate:
                    Singleton<AudioManager>.Instance.Events.gameplaySFX.virusDestroy.Play();
                    break;

                case SpecialBlockType.Unbreakable:
                    Singleton<AudioManager>.Instance.Events.gameplaySFX.metalBoxDestroy.Play();
                    break;
            }
        }

        public override List<GameObject> Explode()
        {
            return new List<GameObject>();
        }

        public override void UpdateGameState(GameState state)
        {
            state.AddSpecialBlock(GetBlockType());
        }
    }
}

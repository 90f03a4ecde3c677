using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serves sprites by name from the sprite sets that its view lists for each atlas. A name that no
/// set holds gets a blank placeholder sprite of that name (made once), so a screen whose art is
/// missing still shows.
/// </summary>
public class SpriteAtlasManagerBehaviour : PersistentSingleton<SpriteAtlasManagerBehaviour>
{
    public enum AtlasType
    {
        GUI
    }

    [Serializable]
    public class Atlas
    {
        public AtlasType type;
        public Sprite[] sprites;
    }

    [SerializeField] private Atlas[] atlases = new Atlas[0];

    private readonly Dictionary<AtlasType, Dictionary<string, Sprite>> lookup = new Dictionary<AtlasType, Dictionary<string, Sprite>>();

    public static Sprite GetSprite(string spriteName, AtlasType atlasType)
    {
        return Instance.FindSprite(spriteName, atlasType);
    }

    private Sprite FindSprite(string spriteName, AtlasType atlasType)
    {
        Dictionary<string, Sprite> sprites;
        if (!lookup.TryGetValue(atlasType, out sprites))
        {
            sprites = new Dictionary<string, Sprite>();
            foreach (Atlas atlas in atlases)
            {
                if (atlas.type != atlasType || atlas.sprites == null)
                    continue;

                foreach (Sprite sprite in atlas.sprites)
                {
                    if (sprite != null && !sprites.ContainsKey(sprite.name))
                    {
                        sprites.Add(sprite.name, sprite);
                    }
                }
            }
            lookup.Add(atlasType, sprites);
        }

        Sprite found;
        if (!sprites.TryGetValue(spriteName, out found))
        {
            found = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
            found.name = spriteName;
            sprites.Add(spriteName, found);
        }
        return found;
    }
}

// The game's scene, as the Unity project holds it: the objects the scripts find by name or tag.
using UnityEngine;

public static class Scene
{
    // The map GameUIController's minimap draws, centred on 0.
    const float MapWidth = 54.64f;
    const float MapHeight = 30.64f;

    public static void Build()
    {
        var stage = new GameObject("Stage Camera");
        // The background music: a blank placeholder clip, looping, off until a fight turns it on.
        var music = stage.AddComponent<AudioSource>();
        music.enabled = false;
        music.clip = new AudioClip { name = "bgm" };
        music.loop = true;
        stage.AddComponent<FlashLogo>();

        var camera = new GameObject("Camera");
        camera.AddComponent<Camera>().orthographic = true;

        AddWall(new Vector2(-MapWidth / 2 - 0.5f, 0), new Vector2(1, MapHeight + 2));
        AddWall(new Vector2(MapWidth / 2 + 0.5f, 0), new Vector2(1, MapHeight + 2));
        AddWall(new Vector2(0, -MapHeight / 2 - 0.5f), new Vector2(MapWidth + 2, 1));
        AddWall(new Vector2(0, MapHeight / 2 + 0.5f), new Vector2(MapWidth + 2, 1));
    }

    static void AddWall(Vector2 position, Vector2 size)
    {
        var wall = new GameObject("Wall");
        wall.tag = "Wall";
        wall.transform.position = position;
        wall.AddComponent<BoxCollider2D>().size = size;
    }

    public static SystemLanguage Language(string code)
    {
        switch (code)
        {
            case "zh":
                return SystemLanguage.ChineseSimplified;
            case "tr":
                return SystemLanguage.ChineseTraditional;
            default:
                return SystemLanguage.English;
        }
    }
}

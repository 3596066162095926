/*
 * Shared constants: the UI package name, tag strings, and `SnakeLayer`, a mask with the SnakeHead
 * and SnakeBody layer bits set.
 */
using UnityEngine;

public class Const
{
    public static readonly string MainPackageName = "Snake";

    public static readonly string SnakeHeadTag = "SnakeHead";
    public static readonly string FoodTag = "Food";
    public static readonly string SnakeBodyTag = "SnakeBody";
    public static readonly string WallTag = "Wall";
    public static int SnakeLayer = 1 << LayerMask.NameToLayer(SnakeHeadTag) | 1 << LayerMask.NameToLayer(SnakeBodyTag);
}

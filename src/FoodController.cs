/*
 * Keeps client-side food objects keyed by their server id. A coroutine creates them from server
 * dictionaries over several frames, reusing inactive objects from two pools split by the sprite
 * name prefix "L". Eating or vanishing removes a food from the map and returns its object to a
 * pool. An eat that arrives before its food is created is recorded, so the later create skips that
 * id. DestroyFoods destroys every live and pooled object, and all state is static and shared by
 * every caller.
 */
using KBEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 食物控制类
/// </summary>
public class FoodController
{
    /// <summary>
    /// Live foods by id. Each object's name is also set to the id as text, which the collision code
    /// parses back on a hit.
    /// </summary>
    private static Dictionary<int, GameObject> _foods = new Dictionary<int, GameObject>();
    /// <summary>
    /// Holds objects for types 1 and 3, built from prefabs S1 to S13.
    /// </summary>
    private static Stack<GameObject> _pool1 = new Stack<GameObject>();
    /// <summary>
    /// Holds objects for every other type, built from prefabs L1 to L10.
    /// </summary>
    private static Stack<GameObject> _pool2 = new Stack<GameObject>();

    /// <summary>
    /// Ids eaten before their food existed here. Each one is consumed by the next CreateFoods that
    /// brings that id.
    /// </summary>
    private static List<int> _notDestroyedFoods = new List<int>();

    public static IEnumerator CreateFoods( Player player, List<object> foods )
    {
        for( int i = 0; i < foods.Count; ++i )
        {
            // A player who went home, even between the batches, keeps no foods of that fight.
            if( !player.IsFighting )
            {
                yield break;
            }
            // Each entry carries id, type, x and y.
            var foodObj = ( Dictionary<string, object> )foods[i];

            int id = ( int )foodObj[ "id" ];
            if( _foods.ContainsKey( id )  )
            {
                // An id that is already live is not created a second time.
                continue;
            }
            if( _notDestroyedFoods.Contains( id ) )
            {
                // The eat came first, so the marker is removed and the food never appears.
                _notDestroyedFoods.Remove( id );
                continue;
            }
            
            int type = ( byte )foodObj[ "type" ];
            // Coordinates arrive as shorts in thousandths of a unit, so 12345 becomes 12.345. The
            // range is therefore about ±32.767.
            float x = ( short )foodObj[ "x" ] / 1000.0f;
            float y = ( short )foodObj[ "y" ] / 1000.0f;

            string resourceName = string.Empty;

            GameObject food = null;

            if( type == 1 || type == 3 )
            {
                if( _pool1.Count > 0 )
                {
                    food = _pool1.Pop();
                }
                else
                {
                    // An int Range excludes its upper bound, so this picks S1 to S13.
                    resourceName = "Prefab/foods/S" + UnityEngine.Random.Range( 1, 14 );
                }
            }
            else if( _pool2.Count > 0 )
            {
                food = _pool2.Pop();
            }
            else
            {
                resourceName = "Prefab/foods/L" + UnityEngine.Random.Range( 1, 11 );
            }

            // A pooled object is reused as is. Its name, tag and position are overwritten below.
            if( food == null )
            {
                food = GameObject.Instantiate( Resources.Load<GameObject>( resourceName ) );
            }

            
            food.name = id.ToString();
            food.tag = Const.FoodTag;

            food.transform.position = new Vector3( x, y );

            food.SetActive( true );

            _foods.Add( id, food );
            // Yields after items 0, 10, 20 and so on, spreading the work across frames.
            if( i % 10 == 0 )
            {
                yield return 1;
            }

        }
        
    }

    /// <summary>
    /// 移除食物
    /// </summary>
    public static void DestroyFoods()
    {
        foreach ( int id in _foods.Keys )
        {
            GameObject.Destroy( _foods[ id ] );
        }
        // The pools are destroyed as well, so later creates instantiate fresh prefabs.
        _foods.Clear();
        _notDestroyedFoods.Clear();

        foreach( var food in _pool1 )
        {
            GameObject.Destroy( food );
        }
        _pool1.Clear();

        foreach( var food in _pool2 )
        {
            GameObject.Destroy( food );
        }
        _pool2.Clear();
    }


    public static void EateFood( int foodID, Player player )
    {
        if( _foods.ContainsKey( foodID ) )
        {
            GameObject food = _foods[ foodID ];
            // The food is removed before the tween, so VanishFoods cannot pool it a second time
            // while it flies.
            _foods.Remove( foodID );
            SnakeController snake = player.renderObj as SnakeController;
            if( snake != null && !snake.Player.IsDead )
            {
                // The food flies to the head in 0.2 seconds, and only then is it hidden and
                // pooled.
                food.transform.DOMove( snake.Head.position, 0.2f ).OnComplete( () =>
                {
                    food.SetActive(false);
                    ReturnFood(food);
                } );
            }
            else
            {
                food.SetActive( false );
                ReturnFood(food);
            }
            
        }
        else
        {
            // The food is unknown yet, so its id is remembered for CreateFoods to skip.
            _notDestroyedFoods.Add( foodID );
        }
    }

    private static void ReturnFood( GameObject food )
    {
        // The pool is chosen by the sprite name. Large prefabs are expected to use sprites whose
        // names begin with "L".
        string resourceName = food.GetComponent<SpriteRenderer>().sprite.name;

        if (resourceName.StartsWith("L"))
        {
            _pool2.Push(food);
        }
        else
        {
            _pool1.Push(food);
        }
    }

    internal static void VanishFoods(List<object> foods)
    {
        for(int i = 0; i < foods.Count; ++i )
        {
            // Here each list item is a plain int id, and ids that are not live are ignored.
            int foodID = (int)foods[i];
            if( _foods.ContainsKey(foodID ) )
            {
                GameObject food = _foods[foodID];
                _foods.Remove(foodID);
                food.SetActive(false);
                ReturnFood(food);
            }
        }
    }
}

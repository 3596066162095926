/*
 * Turns 2D trigger hits on a snake head into KBEngine events for eating food, hitting another
 * snake or hitting a wall. The snake's SnakeController is found on the parent transform on first
 * use and then cached. Hits are ignored while this snake's player is dead. Invincibility on either
 * snake cancels a collision. Events are fired only when this client's own player, or a player it
 * controls through ControledPid, is involved.
 */
using UnityEngine;
using DG.Tweening;
using KBEngine;

/// <summary>
/// 蛇头碰撞检测类
/// </summary>
public class CollisionDececter : MonoBehaviour
{
    // 蛇头缓存变量

    private SnakeController _snakeController;

    public CollisionDececter()
    {

    }

    private SnakeController SnakeController
    {
        get
        {
            if( _snakeController == null )
            {
                // The head collider sits on a child object, so the controller is looked up on the
                // parent and kept after the first non-null result.
                _snakeController = transform.parent.GetComponent<SnakeController>();
            }
            return _snakeController;
        }
    }

    // 碰撞检测回调

    /// <summary>
    /// 碰撞检测
    /// </summary>
    /// <param name="collision"></param>
	public void OnTriggerEnter2D( Collider2D collision )
	{
        if( SnakeController == null )
        {
            Debug.LogError( tag + " " + name  );
        }
        // 如果该玩家已经死亡
        if( SnakeController.Player.IsDead )
        {
            return;
        }

        // 检测碰撞到食物
		if ( collision.tag == Const.FoodTag )
		{
            // 如果该玩家不是自己的
            if( !SnakeController.Player.isPlayer() && SnakeController.Player.ControledPid != Player.Mine.Pid )
            {
                // Food hits count only for this client's own snake or one it controls; any other
                // snake's hit returns here without an event.
                return;
            }
            // 获取到食物ID
            int foodID = int.Parse(collision.name );
            // 触发吃食物事件
            KBEngine.Event.fireIn("WillEate", SnakeController.Player, foodID );
			
		}
		// This check is separate from the food check above, and body and head hits share one path.
		// The event's last argument is 0 for a snake hit, carrying the other player's id, and 1
		// for a wall hit, carrying id 0.
		if ( collision.tag == Const.SnakeBodyTag || collision.tag == Const.SnakeHeadTag )
		{

            // 如果自己无敌
            if (SnakeController.Player.SnakeState == SnakeState.Invincible)
            {
                return;
            }

            // The other snake's controller sits on the parent of the part that was hit, the same
            // layout as this head.
            var snakeController = collision.transform.parent.GetComponent<SnakeController>();

            if (snakeController == SnakeController)
            {
                // Parts of this snake's own body touching its head are ignored.
                return;
            }

            // 如果对方无敌
            if (snakeController.Player.SnakeState == SnakeState.Invincible)
            {
                return;
            }

            // 如果是同队友不用碰撞
            if (SnakeController.Player.TeamID != 0 && SnakeController.Player.TeamID == snakeController.Player.TeamID)
            {
                // A TeamID of 0 means no team. Two snakes that both have TeamID 2 pass through
                // each other, while two with TeamID 0 still collide.
                return;
            }

            // 如果该玩家和撞到的玩家都不是自己的则不处理
            if ( SnakeController.Player.isPlayer() || snakeController.Player.isPlayer() ||
                SnakeController.Player.ControledPid == Player.Mine.Pid  ||
                 snakeController.Player.ControledPid == Player.Mine.Pid )
            {
                // 触发碰撞事件
                KBEngine.Event.fireIn("CollideWithOther", SnakeController.Player, snakeController.Player.id, 0 );
            }
        }
        else if (collision.tag == Const.WallTag)
        {
            // 如果自己无敌
            if (SnakeController.Player.SnakeState == SnakeState.Invincible)
            {
                // A wall hit is reported only for a snake this client owns or controls.
                return;
            }

            // 如果该玩家不是自己的则不处理
            if ( SnakeController.Player.isPlayer() || SnakeController.Player.ControledPid ==
                Player.Mine.Pid )
            {
                // 触发碰撞事件
                KBEngine.Event.fireIn("CollideWithOther", SnakeController.Player, 0, 1 );
            }
        }
    }

}

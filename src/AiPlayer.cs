/*
 * A Player subtype that adds nothing beyond the base constructor.
 */
using UnityEngine;

public class AiPlayer : Player {
    public AiPlayer()
        : base()
    {

    }
}

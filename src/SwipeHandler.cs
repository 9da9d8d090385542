using UnityEngine;

/// <summary>
/// Turns a drag of the mouse or a finger into a move of the scene's board, while the board is
/// Playing and swipes are not disabled.
/// </summary>
public class SwipeHandler : MonoBehaviour
{
    [Range(0f, 200f)]
    public float minSwipeDistance = 50f;

    Vector3 pressPosition;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            pressPosition = Input.mousePosition;
        }

        if (!Input.GetMouseButtonUp(0))
        {
            return;
        }

        Vector3 delta = Input.mousePosition - pressPosition;
        if (delta.magnitude < minSwipeDistance || PublicInfo.DisableSwipeTiles)
        {
            return;
        }

        MoveDriection md;
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
        {
            md = delta.x > 0 ? MoveDriection.Right : MoveDriection.Left;
        }
        else
        {
            md = delta.y > 0 ? MoveDriection.Up : MoveDriection.Down;
        }

        GameManager gameManager = FindObjectOfType<GameManager>();
        TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
        if (gameManager != null && gameManager.State == GameState.Playing)
        {
            gameManager.Move(md);
        }
        else if (tutorialManager != null && tutorialManager.State == GameState.Playing)
        {
            tutorialManager.Move(md);
        }
    }
}

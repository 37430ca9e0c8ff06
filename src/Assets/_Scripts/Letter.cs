/*
 * On a click, while the GameManager is Ready and the tile still has the normal color, greys the
 * tile, adds its object name to the built word and checks that word once its length matches the
 * target's.
 */
using UnityEngine;
using UnityEngine.UI;

public class Letter : MonoBehaviour
{
    //********************* ONCLICK METHODS *************************//
    public void LetterBtn()
    {
        GameManager gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        if (gameManager.statu == GameManager.Statu.Ready && GetComponent<Image>().color == Constants.LETTER_NORMAL_COLOR)
        {
            GetComponent<Image>().color = Constants.LETTER_SELECTED_COLOR;
            gameManager.UpdateCreatedWord(name, gameManager.createdWord.Length);
            if (gameManager.createdWord.Length == gameManager.currentWord.Length)
            {
                gameManager.CheckCreatedWord();
            }
        }
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Shows cash and score, and the result panel that asks whether to continue; its buttons
    /// call ContinueGame, WatchAd and GameManager.ResetGame.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        public static UIManager instance;

        [Header("Texts")]
        public Text CashText;
        public Text ScoreText;

        [Header("Result Screen")]
        public GameObject ResultPanel;
        public Text ResultText;
        public float ResultScreenDelay = 1;

        void Awake()
        {
            instance = this;
        }

        public void SetCash(string cash)
        {
            CashText.text = cash;
        }

        public void SetScore(string score)
        {
            ScoreText.text = score;
        }

        public IEnumerator ShowResultScreen(string message)
        {
            yield return new WaitForSeconds(ResultScreenDelay);

            ResultText.text = message;
            ResultPanel.SetActive(true);
        }

        /// <summary>
        /// Goes on with the same run for RetryCashRequired; with less cash nothing changes.
        /// </summary>
        public void ContinueGame()
        {
            GameManager gameManager = GameManager.instance;
            if (gameManager.currentCash < gameManager.RetryCashRequired)
            {
                return;
            }

            gameManager.currentCash -= gameManager.RetryCashRequired;
            SetCash(string.Format("{0:0}", gameManager.currentCash));

            ResultPanel.SetActive(false);
            gameManager.gameActive = true;
        }

        public void WatchAd()
        {
            Advertisement.Show("rewardedVideo", new ShowOptions { resultCallback = AdResult });
        }

        /// <summary>
        /// Only an ad watched to the end pays AdCashRreward.
        /// </summary>
        void AdResult(ShowResult result)
        {
            if (result == ShowResult.Finished)
            {
                GameManager gameManager = GameManager.instance;
                gameManager.currentCash += gameManager.AdCashRreward;
                SetCash(string.Format("{0:0}", gameManager.currentCash));
            }
        }
    }
}

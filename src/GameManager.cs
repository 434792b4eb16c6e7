/*
 * Keeps one GameManager that survives scene loads and handles scene changes and the game-over
 * sequence. Other scripts reach it through the static Instance. Each scene load hides the
 * game-over screen and restores normal time scale. GameOver shows the screen, animates the text,
 * waits, then reloads the active scene, which in turn triggers that reset.
 */
using Cysharp.Threading.Tasks;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Configs;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    [SerializeField] private AnimationSnapshotConfig animationSnapshotConfig;

    [Header("Game Over UI")] [SerializeField]
    private GameObject gameOverScreen;

    [SerializeField] private TextMeshProUGUI gameOverText;

    [SerializeField] private float tweenDuration = 1f;

    private void Awake()
    {
        // The first instance to wake keeps Instance, and any later copy (for example one placed in
        // a reloaded scene) destroys itself.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (gameOverScreen != null)
        {
            gameOverScreen.SetActive(false);
        }

        // Resets time scale on every load, in case it was changed before the scene switched.
        Time.timeScale = 1f;
    }

    private void Start()
    {
        if (gameOverScreen != null)
        {
            gameOverScreen.SetActive(false);
        }
        
        for (int i = 0; i < animationSnapshotConfig.Snapshots.Count; i++)
        {
            // Unlocks only the first three snapshots (indices 0, 1 and 2) and locks all the rest,
            // every time this object starts.
            animationSnapshotConfig.Snapshots[i].isSkinUnlocked = (i <= 2);
        }
    }

    public void NextScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    public void ToScene(int sceneIndex)
    {
        SceneManager.LoadScene(sceneIndex);
    }


    public void GameOver()
    {
        GameOverAsync().Forget();
    }

    private async UniTaskVoid GameOverAsync()
    {
        if (gameOverScreen != null)
        {
            gameOverScreen.SetActive(true);
        }

        if (gameOverText != null)
        {
            gameOverText.transform.localScale = Vector3.zero;
            Color textColor = gameOverText.color;
            textColor.a = 0f;
            gameOverText.color = textColor;

            // Both tweens use unscaled time so they still play if timeScale has been set to 0.
            Tween.Scale(gameOverText.transform, Vector3.one, tweenDuration, Ease.OutElastic, useUnscaledTime: true);

            Tween.Alpha(gameOverText, 1f, tweenDuration * 0.5f, useUnscaledTime: true);

            // With tweenDuration 1, this waits (1 + 1) × 1000 = 2000 ms of real time. The true
            // flag ignores time scale.
            await UniTask.Delay((int)((tweenDuration + 1f) * 1000.0f), true);
        }

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}

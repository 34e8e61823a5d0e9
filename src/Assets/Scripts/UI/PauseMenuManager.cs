/*
 * Cancel toggles pause: pausing sets Time.timeScale to 0 and shows pauseMenu, and resuming
 * restores 1 and hides it. Update still runs at timeScale 0, so Cancel works while paused.
 */
using UnityEngine;

public class PauseMenuManager : MonoBehaviour
{
    public GameObject pauseMenu;
    public bool IsPaused { get; private set; }

    private void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            if (IsPaused) Resume();
            else Pause();
        }
    }

    void Pause()
    {
        IsPaused = true;
        Time.timeScale = 0;
        pauseMenu.SetActive(true);
        Debug.Log("Paused");
    }

    void Resume()
    {
        IsPaused = false;
        Time.timeScale = 1;
        pauseMenu.SetActive(false);
        Debug.Log("Resumed");
    }
}

/*
 * Drives the in-game HUD from the values GameManager.control holds. Every frame, Update redraws
 * ammo, keys, health and reputation. The public methods swap the held-item icon, open or close a
 * note, fill dialog answer slots, report load progress and fade the screen. Start registers this
 * instance with the manager and starts the fade-in from fadeFromStart. The id passed to UpdateItem
 * decides what UpdateAmmo shows afterwards, through the medkit and showAmmo flags, and FadeTo ends
 * by starting the manager's scene change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using TMPro;
using UnityEngine.UI;

public class GameGuiManager : MonoBehaviour
{
    [Header("References")]
    public Image health;
    public Image damage;
    public PostProcessingProfile profile;
    public List<Sprite> noteSprites;
    public List<Sprite> itemSprites;
    public List<Sprite> gunSprites;
    public TextMeshProUGUI ammoText;
    public TextMeshProUGUI ammoInClipText;
    public TextMeshProUGUI keysText;
    public TextMeshProUGUI specialKeysText;
    public TextMeshProUGUI repText;
    public GameObject note;
    public TextMeshProUGUI noteTitleText;
    public TextMeshProUGUI noteBodyText;
    public List<GameObject> hideOnNoteOpen;
    public List<TextMeshProUGUI> answers;
    public Slider progressSlider;

    public Image item;

    /// <summary>
    /// Set by UpdateItem and read each frame by UpdateAmmo: showAmmo decides whether the ammo texts
    /// appear, and medkit decides whether they show heal charges instead of gun ammo.
    /// </summary>
    bool medkit;
    bool showAmmo;

    public Image dark;
    public Color fadeFromStart = Color.black;
    public float fadeFromStartTime;
    public float fadeFromStartSmoothing;

    // Start is called before the first frame update
    void Start()
    {
        GameManager.control.guiManager = this;

        StartCoroutine(FadeFrom(fadeFromStartTime, fadeFromStartSmoothing, fadeFromStart));
    }

    public void UpdateItem(int id)
    {
        item.color = Color.white;
        item.sprite = itemSprites[id];
        if(id == 1)
        {
            item.sprite = gunSprites[GameManager.control.gun];
            medkit = false;
            showAmmo = true;
        }
        else
        {
            if(id == 2)
            {
                medkit = true;
                showAmmo = true;
            }
            else
            {
                medkit = false;
                showAmmo = false;
            }
        }
    }

    void UpdateAmmo()
    {
        if(showAmmo)
        {
            if(medkit)
            {
                ammoInClipText.text = GameManager.control.healAmmo.ToString();
                ammoText.text = "";
            }
            else
            {
                if (GameManager.control.settings.showAmmoAsClips && !GameManager.control.guns[GameManager.control.gun].reloadPerBullet)
                {
                    // Clip mode shows whole clips left, so 24 rounds with ammoPerClip 8 shows 3;
                    // guns that reload per bullet always show the raw round count.
                    ammoText.text = (GameManager.control.ammo[GameManager.control.gun] / GameManager.control.guns[GameManager.control.gun].ammoPerClip).ToString();
                }
                else
                {
                    ammoText.text = GameManager.control.ammo[GameManager.control.gun].ToString();
                }
                ammoInClipText.text = GameManager.control.ammoInClip[GameManager.control.gun].ToString();
            }
        }
        else
        {
            ammoInClipText.text = "";
            ammoText.text = "";
        }
    }

    void UpdateKeys()
    {
        keysText.text = "x " + GameManager.control.keys;
        specialKeysText.text = "x " + GameManager.control.specialKeys;
    }

    void UpdateHealth()
    {
        if (GameManager.control.settings.showHealthBar)
        {
            // Health is read as 0 to 100: at 50 the bar is half full with red and green both 0.5,
            // and at 100 it is full and pure green.
            health.fillAmount = GameManager.control.health * 0.01f;
            Color col = health.color;
            col.g = GameManager.control.health * 0.01f;
            col.r = 1 - (GameManager.control.health * 0.01f);
            health.color = col;
        }
        else
        {
            health.gameObject.SetActive(false);
        }

        if (GameManager.control.settings.showScreenBlood)
        {
            Color bloodColor = Color.white;
            // Blood opacity rises as health falls: it is 0.75 at 0 health and about 0.42 at 25,
            // and it reaches zero near 56 health.
            bloodColor.a = 0.75f - (GameManager.control.health * 0.01333f);
            damage.color = bloodColor;
        }
    }

    void UpdateRep()
    {
        repText.text = GameManager.control.reputation.ToString();
    }

    public void OpenNote(string title, string body, int id)
    {
        note.transform.GetChild(0).GetComponent<Image>().sprite = noteSprites[id];
        noteTitleText.text = title;
        noteBodyText.text = body;
        note.SetActive(true);
        for(int i = 0;i < hideOnNoteOpen.Count; i++)
        {
            hideOnNoteOpen[i].SetActive(false);
        }
        Debug.Log("Opened Note");
        // Game time stops while the note is open, and CloseNote sets the time scale back to 1.
        Time.timeScale = 0;
        Cursor.lockState = CursorLockMode.None;
    }

    public void CloseNote()
    {
        Time.timeScale = 1;
        note.SetActive(false);
        for (int i = 0; i < hideOnNoteOpen.Count; i++)
        {
            hideOnNoteOpen[i].SetActive(true);
        }
        Debug.Log("Closed Note");
    }

    public void OpenDialogAnswers(List<string> names)
    {
        for(int i = 0; i < names.Count; i++)
        {
            // Labels are numbered from 1. Names must not outnumber the answer slots, and slots
            // beyond names.Count keep their earlier text until CloseDialogAnswers clears them.
            answers[i].text = (i + 1) + ". " + names[i];
        }
    }

    public void CloseDialogAnswers()
    {
        foreach(TextMeshProUGUI m_answer in answers)
        {
            m_answer.text = "";
        }
    }

    public void UpdateProgress(float progress)
    {
        progressSlider.value = progress;
    }

    public IEnumerator FadeTo(float time, float smoothing, Color color, string level)
    {
        dark.gameObject.SetActive(true);
        // Alpha climbs by smoothing per step from 0 to just under 2, and each step waits smoothing
        // / time scaled seconds, so smoothing 0.1 and time 2 give 20 steps of 0.05 s, about one
        // second.
        for (float t = 0; t < 2; t += smoothing)
        {
            color.a = t;
            dark.color = color;
            yield return new WaitForSeconds(smoothing / time);
        }
        // loading is cleared before the scene change, so the next scene's EnvironmentLoader does
        // not respawn saved objects.
        GameManager.control.loading = false;
        StartCoroutine(GameManager.control.GoToScene(level));
    }

    public IEnumerator FadeFrom(float time, float smoothing, Color color)
    {
        // t runs from 1 down past 0 toward -1, and the overlay is hidden once the loop ends.
        for (float t = 1; t > -1; t -= smoothing)
        {
            color.a = t;
            dark.color = color;
            yield return new WaitForSeconds(smoothing / time);
        }
        dark.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateAmmo();
        UpdateKeys();
        UpdateHealth();
        UpdateRep();
    }
}

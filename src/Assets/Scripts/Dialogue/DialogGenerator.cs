/*
 * Plays a branching NPC conversation in speech bubbles. StartDialog launches the Dialog coroutine,
 * which walks a DialogBranch tree from the root, shows each node's lines on timers, then waits for
 * a number key read in Update to choose a child. The coroutine and Update communicate through
 * selected and pressed. The talkingToNpc flag is set on start and cleared by StopDialog, and the
 * game is saved when a conversation ends.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
/// <summary>
/// A node of the conversation tree. answer labels this node in its parent's choice menu, rep is
/// added to reputation when the node is reached, and onTalk fires after its lines.
/// </summary>
[System.Serializable]
public class DialogBranch
{
    public string answer;
    [Multiline]
    public List<string> dialog;
    public List<DialogBranch> branches;
    public int rep;
    public UnityEvent onTalk;
}
public class DialogGenerator : MonoBehaviour
{
    public IEnumerator runningDialog;
    public GameObject speechBubblePrefab;
    public DialogBranch dialog;

    GameObject speechBubble;
    [HideInInspector]
    public DialogBranch currentDialog;
    public int dialogNum = 0;
    public Vector3 offset = new Vector3(0.5f, 2f, 0f);
    public bool talkOnStart = false;
    public bool useTrigger = false;
    private int selected;
    bool pressed = false;
    private void Start()
    {
        currentDialog = dialog;
        if (talkOnStart)
        {
            StartDialog();
        }

    }
    public void StartDialog()
    {
        dialogNum = 0;
        GameManager.control.talkingToNpc = true;
        runningDialog = Dialog();
        StartCoroutine(runningDialog);
    }
    public void StopDialog()
    {
        if (runningDialog != null) StopCoroutine(runningDialog);
        GameManager.control.talkingToNpc = false;
        GameManager.control.guiManager.CloseDialogAnswers();
        Destroy(speechBubble);
    }

    private void Update()
    {
        // Keys 1 to 4 pick branch 0 to 3, and only when the current node has that many branches.
        if (Input.GetKeyDown("1") && currentDialog.branches.Count >= 1){
            selected = 0;
            pressed = true;
            }
        else if (Input.GetKeyDown("2") && currentDialog.branches.Count >= 2)
        {
            selected = 1;
            pressed = true;
        }
         else if (Input.GetKeyDown("3") && currentDialog.branches.Count >= 3)
        {
            selected = 2;
            pressed = true;
        }
        else if (Input.GetKeyDown("4") && currentDialog.branches.Count >= 4)
        {
            selected = 3;
            pressed = true;
        }
        // For a parent flipped to x scale -1, the bubble gets -1 locally, so it ends up unflipped
        // in the world.
        if(speechBubble != null){
            Vector3 scale = speechBubble.transform.parent.lossyScale;
            speechBubble.transform.localScale = scale;
        }
    }

    public IEnumerator Dialog()
    {
         currentDialog = dialog;
            bool talking = true;
            while(talking){
            GameManager.control.reputation += currentDialog.rep;

            // Each line gets a new bubble shown for 0.1 s per character plus 1 s, so a
            // 20-character line stays 3 s. The last line before a choice drops the extra second
            // and stays up while the answers are shown. pressed is cleared after each line, so
            // early key presses are discarded.
            for (int i = dialogNum; i < currentDialog.dialog.Count; i++)
            {
                dialogNum = i;
                speechBubble = Instantiate(speechBubblePrefab, transform.position + offset, transform.rotation, transform);
                TextMeshProUGUI textMesh = speechBubble.GetComponent<SpeechBubble>().text;
                string text = currentDialog.dialog[i];
                textMesh.text = text;

                if (i != currentDialog.dialog.Count - 1)
                {
                    yield return new WaitForSeconds(0.1f * text.Length + 1f);
                    Destroy(speechBubble);
                }
                else if (currentDialog.branches.Count > 0)
                {
                    yield return new WaitForSeconds(0.1f * text.Length);
                }
                else
                {
                    yield return new WaitForSeconds(0.1f * text.Length + 1f);
                    Destroy(speechBubble);
                }
                pressed = false;
            }
           
            currentDialog.onTalk.Invoke();

            if (currentDialog.branches.Count > 0)
            {
                List<string> answers = new List<string>();
                foreach (DialogBranch b in currentDialog.branches)
                {
                    answers.Add(b.answer);
                }

                GameManager.control.guiManager.OpenDialogAnswers(answers);

                yield return new WaitUntil(() => pressed);

                DialogBranch chosenBranch = currentDialog.branches[selected];
                // Removing the chosen branch changes the shared tree, so that answer is no longer
                // offered when the conversation is run again.
                currentDialog.branches.Remove(chosenBranch);
                currentDialog = chosenBranch;
                dialogNum = 0;

                GameManager.control.guiManager.CloseDialogAnswers();
                pressed = false;
            }else{
                 talking = false;
            }
            Destroy(speechBubble);
            }

            Debug.Log("Started save from end of dialog");
            GameManager.control.Save(false);
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // StopDialog runs first so that two Dialog coroutines never run at once.
        if(useTrigger && collision.tag == "Player"){
            StopDialog();
            StartDialog();
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (useTrigger && collision.tag == "Player")
        {
            StopDialog();
        }
    }
}

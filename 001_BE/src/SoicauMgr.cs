/*
 * Draws charts of the round history kept in UITaiXiuManager.Instance.listResult. updateGrid
 * rebuilds all four charts and shows the newest round as text. One chart plots the sums of the
 * last 20 rounds as pooled markers joined by lineSum. Another moves fixed child nodes to the
 * height of each die's face, with one line per die. A third lays out up to 120 side markers. The
 * last builds columns of sums that start a new column on each switch between 11 and above and
 * below 11. Spawned markers are kept in lists so the next rebuild can despawn them first.
 */
using System.Collections.Generic;
using UnityEngine;
using KBEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Lean;

public class SoicauMgr : SingletonMonoBehaviour<SoicauMgr>
{
    /// <summary>
    /// Indexed by face value minus one; only each entry's local y is used, as the row height for
    /// that face.
    /// </summary>
    [SerializeField]
    private Transform[] dices;
    [SerializeField]
    private Transform SumNodes;
    [SerializeField]
    private Transform Nodes1;
    [SerializeField]
    private Transform Nodes2;
    [SerializeField]
    private Transform Nodes3;
    [SerializeField]
    private GameObject taiprefab;
    [SerializeField]
    private GameObject xiuprefab;

    /// <summary>
    /// Only the y distance between score3 and score18 is used, to scale the sum chart.
    /// </summary>
    [SerializeField]
    private Transform score3;

    [SerializeField]
    private Transform score18;
    
    [SerializeField]
    private UILineRenderer lineDice1;
    [SerializeField]
    private UILineRenderer lineDice2;
    [SerializeField]
    private UILineRenderer lineDice3;
    [SerializeField]
    private UILineRenderer lineSum;

    /// <summary>
    /// Markers spawned by ShowGridOne, kept so the next call can return them to the pool.
    /// </summary>
    private List<GameObject> listOneNode = new List<GameObject>();

    [SerializeField]
    private Text textResultRecent;

    [SerializeField]
    private Transform GridFour;
    private List<GameObject> childrenofFour = new List<GameObject>();

    [SerializeField]
    private Transform GridThree;
    private List<GameObject> childrenofThree = new List<GameObject>();

    public void ShowSum(bool value)
    {
        SumNodes.gameObject.SetActive(value);
        lineSum.gameObject.SetActive(value);
    }
    public void ShowNodes1(bool value)
    {
        Nodes1.gameObject.SetActive(value);
        lineDice1.gameObject.SetActive(value);
    }
    public void ShowNodes2(bool value)
    {
        Nodes2.gameObject.SetActive(value);
        lineDice2.gameObject.SetActive(value);
    }
    public void ShowNodes3(bool value)
    {
        Nodes3.gameObject.SetActive(value);
        lineDice3.gameObject.SetActive(value);
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// On an empty history the line charts get zero points, ShowGridThree returns early, and the
    /// text keeps its old value.
    /// </summary>
    public void updateGrid()
    {
        this.ShowGridTwo(UITaiXiuManager.Instance.listResult);
        this.ShowGridOne(UITaiXiuManager.Instance.listResult);
        this.ShowGridFour(UITaiXiuManager.Instance.listResult);
        this.ShowGridThree(UITaiXiuManager.Instance.listResult);

        if (UITaiXiuManager.Instance.listResult.Count != 0)
        {
            this.UpdateTextResult(UITaiXiuManager.Instance.listResult[UITaiXiuManager.Instance.listResult.Count - 1]);
        }
    }

    private void UpdateTextResult(TaiXiuHistory resultTai)
    {
        // For example, a Tài round with sum 12 and dice 3, 4, 5 gives "Tài  12  (3 - 4 - 5)".
        string result = string.Format("{0}  {1}  ({2} - {3} - {4})", 
            resultTai.isTai == true ? "Tài" : "Xỉu", 
            resultTai.score, 
            resultTai.dice1, 
            resultTai.dice2,
            resultTai.dice3);

        textResultRecent.text = result;
    }

    public void CloseSoiCau()
    {
        if (gameObject.activeSelf)
        {
            // Returns the whole chart to the pool, and only while it is active.
            LeanPool.Despawn(gameObject);
        }
    }

    public void ShowGridOne(List<TaiXiuHistory> results)
    {
        // The line stays hidden while its points are rebuilt and is shown again at the end.
        lineSum.gameObject.SetActive(false);

        foreach (GameObject gb in listOneNode)
        {
            LeanPool.Despawn(gb);
        }
        listOneNode.Clear();

        int maxLength = 20;
        float midScore = 10.5f;

        // With 25 results, start is 5, so indices 5 to 24 give 20 points.
        int start = (results.Count < maxLength) ? 0 : results.Count - maxLength;
        float spanY = score18.transform.localPosition.y - score3.transform.localPosition.y;
        lineSum.Points = new Vector2[results.Count - start];
        for (int i = start; i < results.Count; ++i)
        {
            int score = results[i].score;
            GameObject node = LeanPool.Spawn((results[i].isTai == true) ? taiprefab : xiuprefab);
            node.transform.SetParent(SumNodes);
            node.transform.localScale = Vector3.one;
            node.GetComponentInChildren<Text>().text = score.ToString();
            // x steps 40.6 per round from -403.2, so the 20th marker sits at 368.2. y = (score -
            // 10.5) * spanY / 15, which puts a sum of 3 and a sum of 18 exactly spanY apart.
            Vector3 nextPos = new Vector3(-403.2f + 40.6f * (i - start), (score - midScore) * spanY / 15f, 0f);
            node.transform.localPosition = nextPos;
            // The line point equals the marker position, with z dropped, so the line runs through
            // the markers.
            lineSum.Points[i - start] = nextPos;
            listOneNode.Add(node);
        }

        lineSum.gameObject.SetActive(true);
    }

    public void ShowGridTwo(List<TaiXiuHistory> results)
    {
        lineDice1.gameObject.SetActive(false);
        lineDice2.gameObject.SetActive(false);
        lineDice3.gameObject.SetActive(false);

        int maxLength = 20;

        int start = (results.Count < maxLength) ? 0 : results.Count - maxLength;

        // Every pre-placed child is hidden first, so slots past the current count stay hidden.
        foreach (Transform t in Nodes1)
        {
            t.gameObject.SetActive(false);
        }
        foreach (Transform t in Nodes2)
        {
            t.gameObject.SetActive(false);
        }
        foreach (Transform t in Nodes3)
        {
            t.gameObject.SetActive(false);
        }

        lineDice1.Points = new Vector2[results.Count - start];
        lineDice2.Points = new Vector2[results.Count - start];
        lineDice3.Points = new Vector2[results.Count - start];
        for (int i = start; i < results.Count; ++i)
        {
            // Nodes1, Nodes2 and Nodes3 each need at least 20 children. Each child keeps its x
            // from the scene and gets only a new y.
            Transform trans = Nodes1.GetChild(i - start);
            trans.gameObject.SetActive(true);
            // A face of 4 takes the height of dices[3]. Faces must be 1 to 6, or the index falls
            // outside the array.
            Vector3 nextPos = new Vector3(trans.localPosition.x, dices[results[i].dice1 - 1].localPosition.y, 0f);
            lineDice1.Points[i - start] = nextPos;
            trans.localPosition = nextPos;

            trans = Nodes2.GetChild(i - start);
            trans.gameObject.SetActive(true);
            nextPos = new Vector3(trans.localPosition.x, dices[results[i].dice2 - 1].localPosition.y, 0f);
            trans.localPosition = nextPos;
            lineDice2.Points[i - start] = nextPos;

            trans = Nodes3.GetChild(i - start);
            trans.gameObject.SetActive(true);
            nextPos = new Vector3(trans.localPosition.x, dices[results[i].dice3 - 1].localPosition.y, 0f);
            trans.localPosition = nextPos;
            lineDice3.Points[i - start] = nextPos;
        }
        lineDice1.gameObject.SetActive(true);
        lineDice2.gameObject.SetActive(true);
        lineDice3.gameObject.SetActive(true);
    }

    public void ShowGridFour(List<TaiXiuHistory> results)
    {
        int maxLength = 120;

        int start = (results.Count < maxLength) ? 0 : results.Count - maxLength;

        for (int i = 0; i < childrenofFour.Count; i++)
        {
            LeanPool.Despawn(childrenofFour[i]);
        }
        childrenofFour.Clear();

        for (int i = start; i < results.Count; ++i)
        {
            GameObject node = LeanPool.Spawn((results[i].isTai == true) ? taiprefab : xiuprefab);
            // The text is cleared because the same prefabs carry sums when the other charts spawn
            // them.
            node.GetComponentInChildren<Text>().text = string.Empty;
            // Passing false keeps the local values, so the scale set next stays local.
            node.transform.SetParent(GridFour, false);
            node.transform.localScale = Vector3.one;

            childrenofFour.Add(node);
        }
    }

    public void ShowGridThree(List<TaiXiuHistory> results)
    {
        // The number of column starts found, walking back from the newest result, before the
        // window is cut.
        int countNode = 19;

        if(results.Count == 0)
        {
            return;
        }
        int prevScore = results[results.Count - 1].score;
        int start = 0;

        if (results.Count > 1)
        {
            int countSmall = 0;
            for (int i = results.Count - 2; i >= 0; --i)
            {
                int nextScore = results[i].score;
                // A switch across the 11 line uses up one column and restarts the same-side count.
                if ((prevScore >= 11 && nextScore < 11) || (prevScore < 11 && nextScore >= 11))
                {
                    countNode--;
                    countSmall = 0;
                }
                else
                {
                    countSmall++;
                }

                prevScore = nextScore;

                // Six same-side steps in a row also use up a column, as the layout below wraps
                // after six.
                if (countSmall >= 6)
                {
                    countNode--;
                    countSmall = 0;
                }

                // If sums alternate on every round, the budget hits 0 at i = Count - 20, so 20
                // results fill 20 columns. If it never hits 0, start stays 0 and the whole history
                // is drawn.
                if (countNode <= 0)
                {
                    start = i;
                    break;
                }
            }
        }

        foreach (GameObject gb in childrenofThree)
        {
            LeanPool.Despawn(gb);
        }
        childrenofThree.Clear();

        // Columns run right in steps of 40.38 from the top-left point, and rows run down in steps
        // of 38.5.
        Vector2 startpos = new Vector2(-382f, 96f);
        int vPos = 0;
        int hPos = 0;
        for (int i = start ; i < results.Count; ++i)
        {
            int score = results[i].score;
            // The side here comes from the sum (11 or more is Tài), not from isTai as in the other
            // charts.
            GameObject node = LeanPool.Spawn((score >= 11) ? taiprefab : xiuprefab);
            node.transform.SetParent(GridThree);
            node.transform.localScale = Vector3.one;
            node.transform.localPosition = startpos + new Vector2(40.38f * (vPos), -38.5f * hPos);
            childrenofThree.Add(node);
            node.GetComponentInChildren<Text>().text = score.ToString();

            hPos += 1;
            // A switch against the next result starts a new column; the last result has no next.
            if (i < results.Count - 1)
            {
                int nextScore = results[i + 1].score;
                if ((score >= 11 && nextScore < 11) || (score < 11 && nextScore >= 11))
                {
                    vPos++;
                    hPos = 0;
                }
            }

            // A full column of six wraps to the next one; if a switch has already reset hPos, this
            // does nothing.
            if (hPos >= 6)
            {
                vPos++;
                hPos = 0;
            }
		}
    }
}

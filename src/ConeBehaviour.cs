/*
 * Builds each level as a stack of rings read from a map texture. The texture height gives the ring
 * count; its width gives the bars per ring and selects the prefab. A pixel with red 255 makes an
 * enemy bar. Update spins the cone about Y and fills the progress bar from the ball's height above
 * CylinderMini. The level number persists in PlayerPrefs "lavel" and picks the map by modulo. A
 * random row of colorMap supplies the ring gradient (columns 0 and 1) and the sky (columns 2 and
 * 3).
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ConeBehaviour : MonoBehaviour {

    [SerializeField]GameObject myAd;

    [SerializeField] private GameObject EndMenu;

    [SerializeField]  GameObject tare;

    [SerializeField] private GameObject ball;
    [SerializeField] private GameObject cylinder;
    [SerializeField] private GameObject CylinderMini;
    public float rotationSpeed;
    private float rotationSpeedApp;
    [SerializeField] private float distance;
    [SerializeField] private float y_rotation;

    [SerializeField] private GameObject coneObjest;
    [SerializeField] private float y_lenth;

    private GameObject[] rings = new GameObject[0];

    [SerializeField] private GameObject point;

    private float y;
    private float y_rot;

    [SerializeField] private Renderer sky;

    [SerializeField] private Texture2D[] mapList;

    [SerializeField] private Texture2D colorMap;
    private Texture2D map;

    private float firstDistance;

    [SerializeField] private Image distanceBarImg;

    [SerializeField] private TextMeshProUGUI level1;

    [SerializeField] private TextMeshProUGUI level2;

    private int level;

    private AdsManager myAdsManager;

    // Use this for initialization
    void Start () {

        myAdsManager = GameObject.FindGameObjectWithTag("AdsManager").GetComponent<AdsManager>();
        // Keeps the inspector speed so each ReStart can restore it after Ball zeroes
        // rotationSpeed.
        rotationSpeedApp = rotationSpeed;

        ReStart();

    }
	
	// Update is called once per frame
	void Update () {

        transform.eulerAngles += new Vector3(0, Time.deltaTime * rotationSpeed, 0);

        if (ball)
        {
            // For example, with firstDistance 40 and the ball now 10 above CylinderMini, the fill
            // is 0.75.
            distanceBarImg.fillAmount = 1 - (Vector2.Distance(new Vector2(0f, ball.transform.position.y), new Vector2(0f, CylinderMini.transform.position.y)) / firstDistance);
        }


	}

    public void LevelUpdate()
    {
        level++;
        PlayerPrefs.SetInt("lavel", level);
       
        // Marks that a level was cleared, which ReStart needs before it shows the tare panel.
        PlayerPrefs.SetInt("tareLevel", 1);
        ReStart();
        

        PlayerPrefs.SetInt("morto", 0);

        

    }

    public void ReStart()
    {
       

        ball.SetActive(false);
        rotationSpeed = rotationSpeedApp;

        level = PlayerPrefs.GetInt("lavel", 0);

        // The panel appears only while "tare" is still 0 (Via sets it to 1), after a cleared
        // level, and never on level 0.
        if (PlayerPrefs.GetInt("tare", 0) == 0 && PlayerPrefs.GetInt("tareLevel", 0) == 1 && level != 0 && level % 1 == 0)
        {
            tare.SetActive(true);
        }
       
        PlayerPrefs.GetInt("morto", 0);


       

        // Past the last map, the maps start again from the first.
        map = mapList[level % mapList.Length];

        level1.text = level.ToString();
        level2.text = (level + 1).ToString();

        // The height is halved as an integer first: with height 15 and distance 2, the result is 7
        // * 2 = 14.
        y_lenth = (map.height / 2 * distance);

        // For any width other than 3, 4, 6 or 8, coneObjest and the ball's x stay as they were.
        switch (map.width)
        {
            case 3:
                coneObjest = Resources.Load<GameObject>("3Object");
                ball.transform.position = new Vector3(2f, y_lenth + 2f, 0f);
                break;

            case 4:
                coneObjest = Resources.Load<GameObject>("4Object");
                ball.transform.position = new Vector3(2.7f, y_lenth + 2f, 0f);
                break;

            case 6:
                coneObjest = Resources.Load<GameObject>("6Object");
                ball.transform.position = new Vector3(2.7f, y_lenth + 2f, 0f);
                break;

            case 8:

                int[] variant = { 0, 1, 2 };
                // Picks 0, 1 or 2, since the integer upper bound is excluded.
                int val = Random.Range(0, variant.Length);

                switch (val)
                {
                    case 0:
                        coneObjest = Resources.Load<GameObject>("8ObjectUp");
                        ball.transform.position = new Vector3(2.7f, y_lenth + 2f, 0f);

                        break;

                    case 1:
                        coneObjest = Resources.Load<GameObject>("8ObjectPic");
                        ball.transform.position = new Vector3(2.7f, y_lenth + 2f, 0f);
                        break;

                    case 2:
                        coneObjest = Resources.Load<GameObject>("8ObjectFlat");
                        ball.transform.position = new Vector3(2.7f, y_lenth + 2f, 0f);
                        break;
                }
                break;

        }

        
        cylinder.transform.localScale = new Vector3(2, y_lenth + 1, 2);
        



        // With y_lenth 14 and distance 2, point goes to -14, then to -16 before the loop. The
        // first ring sits at -14, and with 15 rows the last sits at 14.
        y = y_lenth * -1;
        point.transform.position = new Vector3(0, y, 0);

        // One unit below the lowest ring, the goal the progress bar measures toward.
        CylinderMini.transform.position = new Vector3(0f, y - 1f, 0f);

        int colorRow = Random.Range(0, colorMap.height);

        sky.material.SetColor("_ColorA", GetColor(2, colorRow));
        sky.material.SetColor("_ColorB", GetColor(3, colorRow));


        // 0 or 1, which flips the direction of the ring gradient.
        int order = Random.Range(0, 2);


        // Old rings are destroyed before the array is replaced. On the first build there are none.
        for (int row = 0; row < rings.Length; row++)
        {
            Destroy(rings[row]);
        }


        rings = new GameObject[map.height];


        point.transform.position = new Vector3(0, point.transform.position.y - distance, 0);

      




        for (int row = 0; row < map.height; row++)
        {

            point.transform.position = new Vector3(0, point.transform.position.y + distance, 0);


            rings[row] = Instantiate(coneObjest, point.transform.position, transform.rotation);

            rings[row].transform.parent = transform;

            // y_rot keeps growing by y_rotation per ring, which twists the stack.
            y_rot += y_rotation;

            rings[row].transform.eulerAngles += new Vector3(0, y_rot, 0);

            Color32 ringColor;


            // t is row / height: 0 at the bottom and (height-1)/height at the top, so the second
            // color is never reached exactly.
            if (order == 0)
                ringColor = Color32.Lerp(GetColor(0, colorRow), GetColor(1, colorRow), (float)row / map.height);
            else
                ringColor = Color32.Lerp(GetColor(1, colorRow), GetColor(0, colorRow), (float)row / map.height);
            

            for (int column = 0; column < map.width; column++)
            {
                Color32 pixel = map.GetPixel(column, row);

               // Each row is a ring, with row 0 at the bottom, and each column a bar. Each prefab needs
               // at least map.width bars.
               rings[row].GetComponentInChildren<BarContainer>().childs[column].GetComponent<Renderer>().material.color = ringColor;


                // These bars turn black and get the "Enemy" tag, which Ball treats as deadly.
                if (pixel.r == 255)
                {
                    rings[row].GetComponentInChildren<BarContainer>().childs[column].GetComponent<Renderer>().material.color = Color.black;
                    rings[row].GetComponentInChildren<BarContainer>().childs[column].gameObject.tag = "Enemy";
                }

            }


        }


        // The ball starts 3 units above the top ring. Its x comes from the width switch.
        ball.transform.position = new Vector3(ball.transform.position.x, rings[map.height - 1].transform.position.y + 3, ball.transform.position.z);

        // Baseline for the progress bar, taken after the ball is placed.
        firstDistance = Vector2.Distance(new Vector2(0f, ball.transform.position.y), new Vector2(0f, CylinderMini.transform.position.y));


        ball.SetActive(true);

        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraBehaviour>().ReSetPosition(ball.transform.position.y);

        

        EndMenu.SetActive(false);


    }




    /// <summary>
    /// x is the colorMap column and y the row.
    /// </summary>
    private Color32 GetColor(int x, int y)
    {
        return colorMap.GetPixel(x, y);
    }

    void OnApplicationPause(bool pause)
    {
        // "morto" is cleared whenever the app is paused or quits.
        PlayerPrefs.SetInt("morto", 0);
    }

    void OnApplicationQuit()
    {
        PlayerPrefs.SetInt("morto", 0);
    }

    public void RewadedLoad()
    {
        // The ball comes back where BallEnd left it, 1.5 units above where it stopped.
        ball.GetComponent<Ball>().endMenu.SetActive(false);
        ball.SetActive(true);

    }


}

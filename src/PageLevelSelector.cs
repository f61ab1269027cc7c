/*
 * Swipe-driven three-page level selector. OnEnable resets the state and picks the starting page
 * from Game.currentLevel. Update waits until the third frame, marks the current page's dot, and
 * turns a horizontal drag longer than a fifth of the scaled screen width into a one-page move
 * clamped to 0..2. It then eases the Missions child toward x = -mCurrentPage and activates the
 * page nearest its position.
 */
using UnityEngine;

public class PageLevelSelector : MonoBehaviour
{

    /// <summary>
    /// Counts frames since enable, so Update can skip its first two frames.
    /// </summary>
    private int mFramecount = 0;

    public int mCurrentPage = 0;




    private bool mMouseIsDown = false;
    private Vector3 mScreenTouchPos;

    private float mPosDiff;

    public GUITexture Page1_Icon;
    public GUITexture Page2_Icon;
    public GUITexture Page3_Icon;

    public Texture2D dotNavigationOff;
    public Texture2D dotNavigationOn;

    public bool isSliding=false;


    public GameObject Page1_Obj;
    public GameObject Page2_Obj;
    public GameObject Page3_Obj;

    public bool mInvalidatePages=true;

    void OnEnable()
    {
        mFramecount = 0;
        mMouseIsDown = false;
        mCurrentPage = 0;
        mPosDiff = 0;
        mInvalidatePages = true;
        // Only x is read when measuring a drag.
        mScreenTouchPos.x = 0;//invalidate value for next time

        Page1_Obj.SetActive(false);
        Page2_Obj.SetActive(false);
        Page3_Obj.SetActive(false);

        mCurrentPage = 0;
        // Levels above 0 use 12 per page (for example level 13 gives 12/12 = 1, page 2). Levels
        // below 0 use 3 per page (for example -4 gives -3/3 = -1, page 2). Level 0 or
        // the -1000 sentinel leave page 0 with no page shown until Update runs.
        if (Game.currentLevel > -1000)
        {
            if (Game.currentLevel > 0)
            {
                int page_no = (Game.currentLevel - 1) / SwfLevelSelector.LEVELS_PER_PAGE;
                // A page_no of 3 or more matches no branch, which leaves page 0 with nothing
                // activated.
                if (page_no == 0) { mCurrentPage = 0; Page1_Obj.SetActive(true); }
                if (page_no == 1) { mCurrentPage = 1; Page2_Obj.SetActive(true); }
                if (page_no == 2) { mCurrentPage = 2; Page3_Obj.SetActive(true); }
            }

            if (Game.currentLevel < 0)
            {
                // Integer division truncates toward zero, so levels -1 to -3 all give page_no 0.
                int page_no = (Game.currentLevel + 1) / SwfLevelSelector.BONUS_PER_PAGE;
                if (page_no == 0) { mCurrentPage = 0; Page1_Obj.SetActive(true); }
                if (page_no == -1) { mCurrentPage = 1; Page2_Obj.SetActive(true); }
                if (page_no == -2) { mCurrentPage = 2; Page3_Obj.SetActive(true); }
            }
        }

        // Any value above 1 lets the easing block run from the first frame Update gets past its
        // wait.
        mPosDiff = 2f;
    }

    void Update()
    {
        mFramecount++;
        if (mFramecount < 3) return;//return until all objects are created
        

        if (mInvalidatePages)
        {
            if (mCurrentPage == 0)
                Page1_Icon.texture = dotNavigationOn;
            else Page1_Icon.texture = dotNavigationOff;
            if (mCurrentPage == 1)
                Page2_Icon.texture = dotNavigationOn;
            else Page2_Icon.texture = dotNavigationOff;
            if (mCurrentPage == 2)
                Page3_Icon.texture = dotNavigationOn;
            else Page3_Icon.texture = dotNavigationOff;
        }

        if (Input.GetMouseButtonDown(0))
        {
            mMouseIsDown = true;
            mScreenTouchPos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            mMouseIsDown = false;
        }
        
        if (mMouseIsDown) 
        {
            float drag = Input.mousePosition.x - mScreenTouchPos.x;
            // A tap leaves mPosDiff as it was, so a slide under way goes on.
            if (Mathf.Abs(drag) > 1f) mPosDiff = drag;
            // A leftward drag advances. For example, with a scaled width of 1000 the threshold is
            // 200, so a drag of -250 moves to the next page. Clearing mMouseIsDown ends the
            // gesture, so one swipe moves at most one page.
            if (-drag > MovieClipUtils.ScreenWidthScaled / 5f)
            {
                mCurrentPage++;
                if (mCurrentPage>2)
                {
                    mCurrentPage=2;
                }
                mMouseIsDown = false;
            }
            else if (drag > MovieClipUtils.ScreenWidthScaled / 5f)
            {
                mCurrentPage--;
                if (mCurrentPage<0)
                {
                    mCurrentPage=0;
                }
                mMouseIsDown = false;
            }
        }

        if (Mathf.Abs(mPosDiff) > 1f)
        {
            Vector3 v = transform.FindChild("Missions").localPosition;
            // Each frame keeps 90% of x and adds a tenth of the target, so x settles at
            // -mCurrentPage. Going to page 1 from 0 gives -0.1, then -0.19, then -0.271.
            v.x = -mCurrentPage * .1f + 0.9f * v.x;

            transform.FindChild("Missions").localPosition = v;

            // Below -1.5 only the third page stays, above -0.5 only the first, and between -1.25
            // and -0.75 only the second. Between these bands nothing is hidden, so two pages can
            // show mid-slide.
            if (v.x < -1.5f)
            {
                Page1_Obj.SetActive(false);
                Page2_Obj.SetActive(false);
            }
            else if (v.x > -.5f)
            {
                Page2_Obj.SetActive(false);
                Page3_Obj.SetActive(false);
            }
            else if (v.x > -1.25f && v.x < -.75)
            {
                Page1_Obj.SetActive(false);
                Page3_Obj.SetActive(false);
            }
        }
       

     

        // Runs after the hiding step, so the current page is active at the end of every frame even
        // if a band just hid it.
        switch (mCurrentPage)
        {
            case 0:
                Page1_Obj.SetActive(true);
                break;
            case 1:
                Page2_Obj.SetActive(true);
                break;
            case 2:
                Page3_Obj.SetActive(true);
                break;
        }
    }
}

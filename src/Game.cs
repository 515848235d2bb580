/*
 * Runs one round of a tile-grid game in single-player or over Photon, and hands control back to
 * the menu when the round ends. NewGame clears the previous round's objects by tag. AddNPCs then
 * sizes a ten-row grid from the background rect, puts each NPC on a towel and marks the towel
 * cells in tileFree. NewBoosters reads that grid next, to scatter boosters and decor without
 * overlap. In single-player a self-rescheduling Invoke counts a 300-second clock down to GameLost.
 * GameWon and GameLost share the gameOver flag, so only the first of them acts.
 */
using UnityEngine;
using System.Collections.Generic;
using EasyMobile;
using UnityEngine.UI;
using UnityEngine.Cloud.Analytics;
using System.Linq;
using DG.Tweening;

public class Game : MonoBehaviour {

    public struct IntVector2
    {
        public int x;
        public int y;

        public IntVector2( int x, int y )
        {
            this.x = x;
            this.y = y;
        }
    }

    public PlayerController player;
    public GameObject background;
    public GameObject items;
    public GameObject pauseButton;

    public GameObject opponentDisconectedPopUp;

    public Sprite[] towelSprites;
    public Sprite[] miscSprites;
    public Sprite[] backgroundSprites;

    public GameObject NPCPrefab;
    public GameObject towelPrefab;
    public GameObject sandPrefab;
    public GameObject edgePrefab;
    public GameObject woodPrefab;
    public GameObject sandCastlePrefab;
    public GameObject bearPrefab;
    public GameObject medKitPrefab;

    /// <summary>
    /// AddNPCs only appends to this list and NewGame replaces it with an empty one, so repeated
    /// AddNPCs calls without NewGame accumulate entries.
    /// </summary>
    public List<GameObject> npcList;
    public int npcNumber;

    public Text gameText;
    public Text timerText;
    public Text takeOverText;

    public bool isMultiplayer;
    /// <summary>
    /// Side of one grid cell in background-local units, rewritten by each AddNPCs call as a tenth
    /// of the background height.
    /// </summary>
    public float tileWidth;
    private int timer;
    /// <summary>
    /// Number of grid rows; the column count is derived from the background's aspect ratio.
    /// </summary>
    private int howManyTiles = 10;
    public bool gameOver;
    /// <summary>
    /// Occupancy grid indexed [column][row], true meaning free. AddNPCs builds it fresh;
    /// NewBoosters has no grid of its own and marks further cells here, so it must run after
    /// AddNPCs.
    /// </summary>
    private bool[][] tileFree;
    private bool paused;

    /// <summary>
    /// Invoke uses scaled time, and only a single-player pause sets the scale to 0, so in
    /// multiplayer the popup hides after 2 seconds even while paused.
    /// </summary>
    public void ShowOpponentDisconectedPopUp()
    {
        opponentDisconectedPopUp.SetActive( true );

        Invoke( "HideOpponentDisconectedPopUp", 2 );
    }

    public void HideOpponentDisconectedPopUp()
    {
        opponentDisconectedPopUp.SetActive( false );
    }

    void Awake()
    {
        // Restores normal time in case a paused single-player round left Time.timeScale at 0.
        Time.timeScale = 1;
    }

    void Start()
    {
        Time.timeScale = 1;
    }

    public void PauseGame()
    {
        UIManager.instance.PlaySound( SOUND.CLICK );

        paused = true;
        player.canGo = false;

        // In multiplayer only the local player stops; NPCs and the time scale are left as they
        // are.
        if( ! isMultiplayer )
        {
            foreach( GameObject npc in npcList )
            {
                NPCController npcControl = npc.GetComponent<NPCController>();
                npcControl.canGo = false;
                npcControl.rig.isKinematic = true;
            }

            // With timeScale at 0 a pending Invoke, such as the next TimerDecrease tick, does not
            // fire until ResumeGame sets the scale back to 1.
            Time.timeScale = 0;
        }
    }

    /// <summary>
    /// Undoes PauseGame step by step; GameQuit also calls it so that time runs again before its
    /// delayed GameOver.
    /// </summary>
    public void ResumeGame()
    {
        UIManager.instance.PlaySound( SOUND.CLICK );

        paused = false;
        player.canGo = true;

        if( ! isMultiplayer )
        {
            Time.timeScale = 1;

            foreach( GameObject npc in npcList )
            {
                NPCController npcControl = npc.GetComponent<NPCController>();
                npcControl.canGo = true;
                npcControl.rig.isKinematic = false;
            }
        }
    }

    /// <summary>
    /// Ticks once per second by rescheduling itself with Invoke. While paused it skips the
    /// decrement but still reschedules, so the chain survives a pause; once gameOver is set it
    /// stops rescheduling.
    /// </summary>
    public void TimerDecrease()
    {
        if( ! paused )
        {
            timer--;

            // Minutes, then seconds padded to two digits: 300 shows ": 5:00", 65 shows ": 1:05", 9
            // shows ": 0:09".
            timerText.text = ": " + ( timer / 60 ).ToString() + ":";    
            
            if( timer % 60 < 10 )
            {
                timerText.text += "0" + ( timer % 60 ).ToString();
            }
            else
            {
                timerText.text += ( timer % 60 ).ToString();
            }
        }

        if(!gameOver)
        {
            // When the count has reached 0 the round is lost instead of another tick being
            // scheduled.
            if(timer>0)
            {
                Invoke( "TimerDecrease", 1 );
            }
            else
            {
                GameLost();
            }
        }
    }

    /// <summary>
    /// Shows the mode-specific message for 2 seconds, then "Start" for 1 second, through
    /// ShowStartText and HideTakeOverText.
    /// </summary>
    public void ShowTakeOverText()
    {
        takeOverText.enabled = true;

        if( isMultiplayer )
        {
            takeOverText.text = LanguageScript.instance.takeOverMultiText;
        }
        else
        {
            takeOverText.text = LanguageScript.instance.takeOverSingleText;    
        }
        
        Invoke("ShowStartText", 2 );
    }

    void ShowStartText()
    {
        // HideTakeOverText halves this again; fontSize is an int, so 15 becomes 30 and comes back
        // to 15 exactly, but if only one of the pair ran the size would stay changed.
        takeOverText.fontSize *= 2;
        takeOverText.text = "Start";
        Invoke( "HideTakeOverText", 1 );
    }

    void HideTakeOverText()
    {
        takeOverText.fontSize /= 2;
        takeOverText.enabled = false;
    }

    public void NewGame()
    {
        ShowTakeOverText();

        paused = false;
        pauseButton.SetActive(true);

        UIManager.instance.PlayMusic();
        gameOver = false;
        gameText.gameObject.SetActive(true);
        gameText.text=string.Empty;

        if(!isMultiplayer)
        {
            player.NewVariables();
        }

        // Removes objects left from the previous round, picked by tag; FindGameObjectsWithTag
        // returns only active objects, and Destroy takes effect at the end of the frame.
        foreach (GameObject screen in GameObject.FindGameObjectsWithTag("Screen"))
        {
            Destroy(screen);
        }

        foreach (GameObject screen in GameObject.FindGameObjectsWithTag("BuildedScreen"))
        {
            Destroy(screen);
        }

        foreach (GameObject npc in GameObject.FindGameObjectsWithTag("NPC"))
        {
            Destroy(npc);
        }

        foreach (GameObject towel in GameObject.FindGameObjectsWithTag("Towel"))
        {
            Destroy(towel);
        }

        foreach (GameObject sandCastle in GameObject.FindGameObjectsWithTag("SandCastle"))
        {
            Destroy(sandCastle);
        }

        foreach (GameObject beer in GameObject.FindGameObjectsWithTag("Beer"))
        {
            Destroy(beer);
        }

        foreach (GameObject mine in GameObject.FindGameObjectsWithTag("Mine"))
        {
            Destroy(mine);
        }

        foreach (GameObject medKit in GameObject.FindGameObjectsWithTag("MedKit"))
        {
            Destroy(medKit);
        }

        
        npcList = new List<GameObject>();
        // Integer division: level 1 gives 1 NPC, levels 2 and 3 give 2, level 4 gives 3. In
        // multiplayer AddNPCs replaces this count with a random one.
        npcNumber = ( UIManager.instance.currentLevel + 2 ) / 2;
        // Only the master client, or a single-player game, lays out NPCs and towels.
        if( ( isMultiplayer && PhotonNetwork.isMasterClient ) || ! isMultiplayer)
        {
            AddNPCs( npcNumber, gameObject, items, false );
        }

        // Set to 301 so that the first TimerDecrease call below decrements to 300 and shows 5:00.
        timer = 301;

        if( ! isMultiplayer )
        {
            TimerDecrease();
        }

        // NewBoosters reads tileFree, so it runs only on the branches where AddNPCs has just
        // rebuilt it. Multiplayer picks 1 to 4 castles; single-player picks 1 or 2 on even levels
        // and 3 or 4 on odd ones, as the int Random.Range excludes its upper bound.
        if( isMultiplayer && PhotonNetwork.isMasterClient )
        {
            NewBoosters( Random.Range( 1, 5 ) );
        }
        else if( ! isMultiplayer )
        {
            NewBoosters( UIManager.instance.currentLevel % 2 == 0 ? Random.Range( 1, 3 ) : Random.Range( 3, 5 ) );
        }

        if( isMultiplayer )
        {
            UnityAnalytics.CustomEvent( "multiplayerStarted", new Dictionary<string, object>() );
        }
        else
        {
            UnityAnalytics.CustomEvent( "singleplayerStarted", new Dictionary<string, object>() );    
        }
        
    }

    public void AddNPCs( int npcNumber, GameObject parent, GameObject itemsParent, bool canGo )
    {
        RectTransform rectTransform = background.GetComponent<RectTransform>();
        // -rect.y is half the height when the pivot is centred, so this is height / 10; a
        // 1920x1080 rect gives 108.
        tileWidth = ( -rectTransform.rect.y * 2 ) / howManyTiles;

        int currentSkin = Shop.instance.currentSkin;

        GameObject newNpc;
        GameObject newTile;
        RectTransform rectTile;
        RectTransform rectNpc;
        Image newspriteRenderer;

        // Columns from the aspect ratio, truncated: 1920x1080 gives (-960 / -540) * 10 = 17.77, so
        // 17 columns.
        int screenCountX = (int)( ( rectTransform.rect.x / rectTransform.rect.y ) * howManyTiles );
        // Every cell starts free; rebuilding the grid here drops whatever an earlier layout or
        // NewBoosters marked.
        tileFree = new bool[screenCountX][ ];
        for(int i = 0; i < screenCountX; i++ )
        {
            tileFree[i] = new bool[howManyTiles];
            for( int j = 0; j < howManyTiles; j++ )
            {
                tileFree[i][j] = true;
            }
        }

        if( isMultiplayer )
        {
            // Multiplayer overrides the caller's count with 1 to 9 NPCs.
            npcNumber = Random.Range( 1, 10 );
        }

        // Column spacing between NPC slots, at least 3: with 17 columns, 2 NPCs give 15 / 2 = 7,
        // while 9 NPCs give 15 / 9 = 1, raised to 3.
        int distanceX = ( ( screenCountX - 2 ) / npcNumber ) > 2 ? ( ( screenCountX - 2 ) / npcNumber ) : 3;

        // Runs zero times on a multiplayer client that is not the master.
        for(int i = 0; ( i < npcNumber && ! isMultiplayer ) || ( i < npcNumber && ( isMultiplayer && PhotonNetwork.isMasterClient ) ); i++ )
        {
            if(!isMultiplayer)
            {
                newNpc = Object.Instantiate(NPCPrefab);    
            }
            else
            {
                newNpc = PhotonNetwork.InstantiateSceneObject( NPCPrefab.name, new Vector3( 0, 0, 0 ), Quaternion.identity, 0, null );
            }

            // SendMessage delivers GoTimer to whichever component on the NPC defines it.
            newNpc.SendMessage("GoTimer");

            if(!isMultiplayer)
            {
                newTile = Object.Instantiate(towelPrefab);    
            }
            else
            {
                newTile = PhotonNetwork.InstantiateSceneObject( towelPrefab.name, new Vector3( 0, 0, 0 ), Quaternion.identity, 0, null );
            }

            // Type 1 lays the towel vertically over two cells; types 0 and 2 lay it horizontally.
            int towelType = Random.Range( 0, 3 );
            rectTile = newTile.GetComponent<RectTransform>();

            // Start column is the NPC's slot plus a random offset inside it: with distanceX 7 and
            // i = 1, 7 % 15 = 7 plus 1 to 5 gives column 8 to 12. The row is 2 to 7.
            int tileX = i * distanceX % ( screenCountX - 2 ) + Random.Range( 1, ( distanceX - 1 ) );
            int tileY = Random.Range( 2, ( howManyTiles - 2 ) );

            // (horizontal, vertical) is the step from the first towel cell to the second. firstX
            // and lastY, one row below the start, mark where a full scan ends.
            int horizontal = 1;
            int vertical = 0;
            int firstX = tileX;
            int lastY = ( tileY - 1 );
            if(towelType == 1)
            {
                rectTile.sizeDelta = new Vector2( tileWidth, tileWidth * 2 );
                horizontal=0;
                vertical = 1;
            }
            else
            {
                rectTile.sizeDelta = new Vector2( tileWidth*2, tileWidth );
            }

            // Rejects the spot if either towel cell, or any of the eight cells around the first
            // one, is taken, which keeps a one-cell gap around towels already placed.
            if(
                !tileFree[tileX][tileY] || 
                !tileFree[tileX + horizontal][tileY + vertical] || 
                !tileFree[tileX +1][tileY] || 
                !tileFree[tileX][tileY+1] ||
                !tileFree[tileX - 1][tileY] || 
                !tileFree[tileX][tileY - 1] || 
                !tileFree[tileX + 1][tileY + 1] ||
                !tileFree[tileX - 1][tileY + 1] ||
                !tileFree[tileX + 1][tileY - 1] || 
                !tileFree[tileX - 1][tileY - 1]
                )
            {
                int cageEscapes = 0;
                // Walks up the column and then on to the next one until a spot with the same
                // clearance turns up. Rows run 1 to 7 before moving a column right, columns wrap
                // back to 1 at screenCountX - 1, and cageEscapes caps the walk at 5 column wraps.
                while( ( tileX != firstX || tileY != lastY ) && cageEscapes < 5 )
                {
                    if(
                    tileFree[tileX][tileY] &&
                    tileFree[tileX + horizontal][tileY + vertical] &&
                    tileFree[tileX + 1][tileY] &&
                    tileFree[tileX][tileY + 1] &&
                    tileFree[tileX - 1][tileY] &&
                    tileFree[tileX][tileY - 1] &&
                    ! ( ! tileFree[tileX + 1][tileY + 1] ||
                    ! tileFree[tileX - 1][tileY + 1] ||
                    ! tileFree[tileX - 1][tileY - 1] ||
                    ! tileFree[tileX + 1][tileY - 1] )
                    )
                    {
                        break;
                    }

                    tileY++;

                    if(tileY >= howManyTiles-2)
                    {
                        tileY=1;
                        tileX++;

                        if(tileX >= screenCountX - 1)
                        {
                            cageEscapes++;
                            tileX=1;
                        }
                    }
                }
            }

            // Ending on (firstX, lastY) means the walk went all the way round without a clear
            // spot. The second walk then takes any place where just the two towel cells are free,
            // ignoring the gap.
            if( tileX == firstX && tileY == lastY )
            {
                if(!tileFree[tileX][tileY] || !tileFree[tileX + horizontal][tileY + vertical])
                {
                    do
                    {
                        if(tileFree[tileX][tileY] && tileFree[tileX + horizontal][tileY + vertical])
                        {
                            break;
                        }

                        tileY++;

                        if(tileY>=howManyTiles-2)
                        {
                            tileY=1;
                            tileX++;

                            if(tileX>=screenCountX-1)
                            {
                                tileX = 1;
                            }
                        }
                    }
                    while(tileX!=firstX || tileY!=lastY);
                }
            }

            // Only the two towel cells are marked; the gap cells stay free and may later get
            // boosters or decor.
            tileFree[tileX][tileY] = false;
            tileFree[tileX + horizontal][tileY + vertical] = false;
            rectTile.SetParent( itemsParent.transform );
            rectTile.localScale = new Vector3( 1, 1, 1 );
            // Centres the towel on its cells: in the 1920x1080 example a horizontal towel at
            // column 8 gets x = 108 * 9 - 960 = 12, the edge between its two cells.
            rectTile.localPosition = new Vector3( tileWidth * ( tileX + 0.5f * ( 1 + horizontal ) ) + rectTransform.rect.x, tileWidth * ( tileY + 0.5f * ( 1 + vertical ) ) + rectTransform.rect.y, 0 );

            newspriteRenderer = newTile.GetComponent<Image>();
            if(currentSkin==0)
            {
                newspriteRenderer.sprite = towelSprites[towelType];
            }
            else
            {
                // Zombie towels use entries 7..9, matching towelType 0..2.
                newspriteRenderer.sprite = UIManager.instance.zombieBackgroundSprites[7+towelType];
            }

            rectNpc = newNpc.GetComponent<RectTransform>();
            rectNpc.SetParent( parent.transform );
            rectNpc.localScale = new Vector3( 1, 1, 1 );
            // The NPC sits on the towel's centre, one cell wide.
            rectNpc.localPosition = rectTile.localPosition;
            rectNpc.sizeDelta = new Vector2( tileWidth, tileWidth );

            // canGo is only ever set to true here; passing false leaves the prefab's own value.
            if( canGo )
            {
                rectNpc.GetComponent<NPCController>().canGo = true;
            }

            npcList.Add( newNpc );
        }
    }

    /// <summary>
    /// Places one beer and the castles, or mines in the zombie skin, plus a med kit there. It then
    /// fills about a fifth of the free cells with decor towels. Needs the tileFree built by
    /// AddNPCs.
    /// </summary>
    public void NewBoosters( int numberOfCastles )
    {
        int currentSkin = Shop.instance.currentSkin;

        // int Random.Range excludes the upper bound, so this is always 1.
        int numberOfBeers = Random.Range( 1, 2 );

        int howManyBoosters = numberOfCastles + numberOfBeers;
        List<GameObject> boostersList = new List<GameObject>();


        RectTransform rectBackGround = background.GetComponent<RectTransform>();
        float tileW = ( -rectBackGround.rect.y * 2 ) / howManyTiles;

        int screenCountX = (int)( ( rectBackGround.rect.x / rectBackGround.rect.y ) * howManyTiles );

        GameObject newBooster;

        for( int i = 0; i < howManyBoosters; i++ )
        {
            // The first numberOfBeers entries come from bearPrefab, the rest from
            // sandCastlePrefab.
            if( i < numberOfBeers )
            {
                if(!isMultiplayer)
                {
                    boostersList.Add( Object.Instantiate( bearPrefab ) );   
                }
                else
                {
                    // Boosters use PhotonNetwork.Instantiate, where NPCs and towels use
                    // InstantiateSceneObject.
                    newBooster = PhotonNetwork.Instantiate( bearPrefab.name, new Vector3( 0, 0, 0 ), Quaternion.identity, 0, null );
                    boostersList.Add( newBooster );
                }
                
                if( currentSkin == 1 )
                {
                    Image spriteRenderer = boostersList [ boostersList.Count - 1 ].GetComponent<Image>();
                    spriteRenderer.sprite = UIManager.instance.zombieBackgroundSprites[ Random.Range( 12, 14 ) ];
                }
            }
            else
            {
                if( ! isMultiplayer )
                {
                    boostersList.Add( Object.Instantiate( sandCastlePrefab ) );  
                }
                else
                {
                    newBooster = PhotonNetwork.Instantiate( sandCastlePrefab.name, new Vector3( 0, 0, 0 ), Quaternion.identity, 0, null );
                    boostersList.Add( newBooster );
                }
                
                if( currentSkin == 1 )
                {
                    // In skin 1 castles are retagged "Mine", a tag NewGame's cleanup also looks
                    // for.
                    boostersList[ boostersList.Count - 1 ].tag = "Mine";
                    Image spriteRenderer = boostersList [ boostersList.Count - 1 ].GetComponent<Image>();
                    spriteRenderer.sprite = UIManager.instance.zombieBackgroundSprites[ Random.Range( 10, 12 ) ];
                }
            }
        }

        if( currentSkin == 1 )
        {
            if( !isMultiplayer )
            {
                boostersList.Add( Object.Instantiate( medKitPrefab ) ); 
            }
            else
            {
                newBooster = PhotonNetwork.Instantiate( medKitPrefab.name, new Vector3( 0, 0, 0 ), Quaternion.identity, 0, null );
                boostersList.Add( newBooster );
            }

            // Keeps howManyBoosters equal to boostersList.Count, so the placing loop below removes
            // every entry exactly once.
            howManyBoosters++;
        }

        // Spacing of at least 2: with 17 columns and 5 boosters, 15 / 5 = 3, so booster slot i
        // starts at column 3i plus 1 or 2.
        int distanceX = ( ( screenCountX - 2 ) / howManyBoosters ) > 1 ? ( ( screenCountX - 2 ) / howManyBoosters ) : 2;

        for( int i = 0; i < howManyBoosters; i++ )
        {
            int tileX = i * distanceX % ( screenCountX - 2 ) + Random.Range( 1, distanceX );
            int tileY = Random.Range( 2, ( howManyTiles - 2 ) );

            int firstX = tileX;
            int lastY = ( tileY - 1 );

            // Placing a random remaining entry and then removing it shuffles which booster lands
            // in which slot; the list never empties inside the loop, as its count starts equal to
            // howManyBoosters.
            int randomBooster = Random.Range( 0, boostersList.Count );

            // Only this one cell is checked, with no gap. The walk covers rows 1 to 8, wraps
            // columns from screenCountX - 1 back to 1, and ends on a free cell or back at (firstX,
            // lastY).
            if( !tileFree[tileX][tileY] )
            {
                while( tileX != firstX || tileY != lastY )
                {
                    if( tileFree[tileX][tileY] )
                    {
                        break;
                    }

                    tileY++;

                    if( tileY == howManyTiles - 1 )
                    {
                        tileY = 1;
                        tileX++;

                        if( tileX == screenCountX - 1 )
                        {
                            tileX = 1;
                        }
                    }
                }
            }          

            tileFree[tileX][tileY] = false;

            RectTransform rectTransform = boostersList[randomBooster].GetComponent<RectTransform>();
            rectTransform.SetParent( items.transform );
            rectTransform.localScale = new Vector3( 1, 1, 1 );
            rectTransform.sizeDelta = new Vector2( tileW, tileW );
            rectTransform.localPosition = new Vector3( tileW * ( tileX + 0.5f ) + rectBackGround.rect.x, tileW * ( tileY + 0.5f ) + rectBackGround.rect.y, 0 );

            boostersList.RemoveAt( randomBooster );
        }

        // Counts free cells over the whole grid, border included: 170 cells minus 4 towel cells
        // and 5 boosters leaves 161, giving 32 decor items.
        int freeTilesCount = 0;
        for( int x = 0; x < screenCountX; x++ )
        {
            for( int y = 0; y < howManyTiles; y++ )
            {
                if( tileFree[x][y] )
                {
                    freeTilesCount++;
                }
            }
        }
        
        howManyBoosters = freeTilesCount/5;
        for( int i = 0; i < howManyBoosters; i++ )
        {
            if(!isMultiplayer)
            {
                // boostersList is empty after the loop above, so it now holds only the decor
                // towels.
                boostersList.Add( Object.Instantiate( towelPrefab ) );
            }
            else
            {
                boostersList.Add( PhotonNetwork.InstantiateSceneObject( towelPrefab.name, new Vector3( 0, 0, 0 ), Quaternion.identity, 0, null ) );
            }
        }

        for( int i = 0; i < howManyBoosters; i++ )
        {
            // Decor goes through the columns in turn, 0 to screenCountX - 2, each with a random
            // row from 1 to 8; this walk wraps rows and columns to 0 instead of 1.
            int tileX = i % ( screenCountX - 1 );
            int tileY = Random.Range( 1, ( howManyTiles - 1 ) );

            int firstX = tileX;
            int lastY = ( tileY - 1 );

            int randomMisc = Random.Range( 0, boostersList.Count );

            if( !tileFree[tileX][tileY] )
            {
                while( tileX != firstX || tileY != lastY )
                {
                    if( tileFree[tileX][tileY] )
                    {
                        break;
                    }

                    tileY++;

                    if( tileY == howManyTiles - 1 )
                    {
                        tileY = 0;
                        tileX++;

                        if( tileX == screenCountX - 1 )
                        {
                            tileX = 0;
                        }
                    }
                }
            }

            tileFree[tileX][tileY] = false;

            RectTransform rectTransform = boostersList[randomMisc].GetComponent<RectTransform>();
            
            Image spriteRenderer = boostersList[randomMisc].GetComponent<Image>();
            // Outside skin 1 the first two decor items get the last miscSprites entry. All others
            // draw from the remaining entries, since the int Random.Range excludes its upper
            // bound.
            if( i < 2 && currentSkin != 1 )
            {
                spriteRenderer.sprite = miscSprites [ miscSprites.Length - 1 ];
            } 
            else
            {
                spriteRenderer.sprite = miscSprites[ Random.Range( 0, miscSprites.Length - 1 ) ];
            }

            rectTransform.SetParent( items.transform );
            rectTransform.localScale = new Vector3( 1, 1, 1 );
            rectTransform.sizeDelta = new Vector2( tileW, tileW );
            rectTransform.localPosition = new Vector3( tileW * ( tileX + 0.5f ) + rectBackGround.rect.x, tileW * ( tileY + 0.5f ) + rectBackGround.rect.y, 0 );

            boostersList.RemoveAt( randomMisc );
        }
    }

    public void AddBackground()
    {
        foreach(Transform temp in background.transform)
        {
            // Unity adds "(Clone)" to the names of instantiated objects, so tiles from an earlier
            // call fail this name-length test and are destroyed, while children with shorter names
            // stay.
            if(temp.name.Length>8)
            {
                Destroy(temp.gameObject);
            }
        }

        GameObject newScreen;
        RectTransform rect = background.GetComponent<RectTransform>();
        // Local copy of the cell size; the tileWidth field is not changed here.
        float tileWidth = ( -rect.rect.y * 2 ) / howManyTiles;
        // Kept as a float, so the j loop covers the partial last column: 17.77 gives columns 0 to
        // 17, one more than the 17 used for tileFree.
        float screenCountX = ( rect.rect.x / rect.rect.y ) * howManyTiles;

        for( int i = 0; i < howManyTiles; i++ )
        {
            for(int j = 0; j < screenCountX; j++ )
            {
                // The top row (9) uses edgePrefab and row 0 woodPrefab; all rows between are sand,
                // re-skinned when a skin above 0 is active.
                if( i == howManyTiles - 1 )
                {
                    newScreen = Object.Instantiate( edgePrefab ); 
                }
                else if( i == 0 )
                {
                    newScreen = Object.Instantiate( woodPrefab ); 
                }
                else
                {
                    newScreen = Object.Instantiate( sandPrefab ); 
                    if( Shop.instance.currentSkin > 0 )
                    {
                        newScreen.GetComponent<Image>().sprite = backgroundSprites[Shop.instance.currentSkin];
                    }
                }

                RectTransform rectTransform = newScreen.GetComponent<RectTransform>();
                rectTransform.SetParent( background.transform );
                rectTransform.localScale = new Vector3( 1, 1, 1 );
                // 2% larger than the spacing, so neighbouring tiles overlap slightly instead of
                // meeting edge to edge.
                rectTransform.sizeDelta = new Vector2( tileWidth * 1.02f, tileWidth * 1.02f );
                rectTransform.localPosition = new Vector3( tileWidth * ( j + 0.5f ) + rect.rect.x, tileWidth * ( i + 0.5f ) + rect.rect.y, 0 );
            }
        }
    }

    public void GameWon()
    {
        if( ! gameOver ) // nie wchodzi dwa razy
        {
            UIManager.instance.PlaySound( SOUND.DING_WIN );

            gameOver = true;

            // Unlocks the next level only when the highest unlocked level was just won, up to
            // level 18, and saves it under the "level" PlayerPrefs key.
            if( ! isMultiplayer )
            {
                if(UIManager.instance.currentLevel == UIManager.instance.maxLevel )
                {
                    if(UIManager.instance.maxLevel < 18)
                    {
                        UIManager.instance.maxLevel++;
                        PlayerPrefs.SetInt("level", UIManager.instance.maxLevel);
                        Menu.instance.UpdateLevel();
                    }
                }
            }
            
            player.canGo = false;
            pauseButton.SetActive( false );
            WinScreen.instance.SetScore( true, player.percentsOfAreaTaken, player.GetComponent<PlayerAnimation>().DirectionToSprite( string.Empty ), isMultiplayer );
        }
    }

    public void GameLost()
    {
        // Uses the same guard as GameWon, so each round ends with a single result.
        if( ! gameOver )
        {
            UIManager.instance.PlaySound( SOUND.DING_LOSE );

            gameOver = true;
            player.canGo = false;
            pauseButton.SetActive( false );

            WinScreen.instance.SetScore( false, player.percentsOfAreaTaken, player.GetComponent<PlayerAnimation>().DirectionToSprite( string.Empty ), isMultiplayer );
        }
    }

    public void GameQuit()
    {
        // Brings a single-player game back to time scale 1 first; at scale 0 the delayed GameOver
        // would never fire. Setting gameOver also ends the TimerDecrease chain.
        ResumeGame();

        gameOver = true;
        Invoke( "GameOver", 0.1f );

    }

    public void GameOver()
    {
        // Spawns 20 moving NPCs as the menu backdrop, locally through the single-player game.
        Menu.instance.singleplayer.AddNPCs( 20, Menu.instance.NPCs, Menu.instance.items, true );

        if( isMultiplayer )
        {
            // Each Photon step is guarded by its matching state, so leaving works from any point
            // of the connection.
            if( PhotonNetwork.inRoom )
            {
                PhotonNetwork.LeaveRoom();
            }

            if( PhotonNetwork.insideLobby )
            {
                PhotonNetwork.LeaveLobby();
            }

            if( PhotonNetwork.connected )
            {
                PhotonNetwork.Disconnect();
            }
        }

        UIManager.instance.StopMusic();

        Menu.instance.gameObject.SetActive( true );
        gameText.gameObject.SetActive( false );
        gameObject.SetActive( false );
        // Drops a pending timer tick, if there is one.
        CancelInvoke( "TimerDecrease" );
    }
}

/*
 * Keeps the size and sprite of a networked item in step over Photon. The sending side writes
 * width, height and sprite name; a receiving client reads them in that same order. It then parents
 * the item under the multiplayer game's items and maps the name to a sprite of its own current
 * skin.
 */
using UnityEngine;

public class ItemsScript : MonoBehaviour {

    private PlayerController player;
    private RectTransform rectTransform;
    private Game game;
    private BoxCollider2D collider;
    private UnityEngine.UI.Image image;
    private bool init;

    void Awake()
    {
        // GetComponentInParent starts at this object itself, so the first call gives this object's
        // own transform and the Game is then looked for from here upward.
        game = GetComponentInParent< Transform >().gameObject.GetComponentInParent< Game >();
        rectTransform = GetComponent< RectTransform >();
        image = GetComponent< UnityEngine.UI.Image >();
    }

    private void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
    {
        // An inactive item neither writes nor reads.
        if( gameObject.activeInHierarchy )
        {
            if( stream.isWriting )
            {
                stream.SendNext( rectTransform.sizeDelta.x );
                stream.SendNext( rectTransform.sizeDelta.y );

                stream.SendNext( image.sprite.name );
            }
            else
            {
                // Fetches the components once on the first read, in case they were not set yet.
                if( ! init )
                {
                    rectTransform = GetComponent< RectTransform >();
                    image = GetComponent< UnityEngine.UI.Image >();
                    init = true;
                }

                game = Menu.instance.multiplayer;
                float sizeDeltaX = (float)stream.ReceiveNext();
                float sizeDeltaY = (float)stream.ReceiveNext();
                
                gameObject.transform.SetParent( game.items.transform );
                gameObject.transform.localScale = new Vector3( 1, 1, 1 );
                rectTransform.sizeDelta = new Vector2( sizeDeltaX, sizeDeltaY );

                string spriteName = (string)stream.ReceiveNext();
                // Searches miscSprites first, then towelSprites, by name; if no name matches, the
                // image keeps its sprite. Setting pos to 100 ends the loop when the two arrays
                // hold no more than 101 sprites together.
                for( int pos = 0; pos < game.towelSprites.Length + game.miscSprites.Length; ++pos )
                {
                    if( pos < game.miscSprites.Length )
                    {
                        if( game.miscSprites[ pos ].name == spriteName )
                        {
                            if( Shop.instance.currentSkin == 0 )
                            {
                                image.sprite = game.miscSprites[ pos % game.miscSprites.Length ]; 
                            }
                            else
                            {
                                // Outside skin 0 the last misc entry maps to index 0: with 5
                                // entries, pos 4 gives 4 % 4 = 0, while 0 to 3 map to themselves.
                                image.sprite = game.miscSprites[ pos % ( game.miscSprites.Length - 1 ) ]; 
                            }

                            pos = 100;
                        }
                    }
                    else if( game.towelSprites[ pos - game.miscSprites.Length ].name == spriteName )
                    {
                        if( Shop.instance.currentSkin == 0 )
                        {
                            image.sprite = game.towelSprites[ pos - game.miscSprites.Length ]; 
                        }
                        else
                        {
                            // Same 7 + towel index mapping that AddNPCs uses for skin towels.
                            image.sprite = UIManager.instance.zombieBackgroundSprites[ 7 + pos - game.miscSprites.Length ]; 
                        }

                        pos = 100;
                    }
                }
            }
        }
    }
}

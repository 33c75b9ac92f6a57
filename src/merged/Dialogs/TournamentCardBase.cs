/*
 * Base class for tournament cards: SetupProfilePic builds a new PlayerImage, hands it both icon
 * collections, and lets it fill ProfilePic from the player's name and Facebook id.
 */
using UnityEngine;
using Engine;

public class TournamentCardBase : MonoBehaviour
{
    public tk2dSprite ProfilePic;
    public tk2dSpriteCollectionData FallbackFakePlayerIconCollection { get; set; }
    public tk2dSpriteCollectionData DefaultIconCollection { get; set; }
    public PlayerImage PlayerImageObj;
    
    protected void SetupProfilePic(TournamentPlayer player)
    {
        // Cards that are inactive or disabled are skipped entirely.
        if (!isActiveAndEnabled)
            return;
        
        PlayerImageObj = new PlayerImage();
        PlayerImageObj.FallbackFakePlayerIconCollection = FallbackFakePlayerIconCollection;
        PlayerImageObj.DefaultIconCollection = DefaultIconCollection;
        
        PlayerImageObj.SetupProfilePic(player.Name, player.FacebookId, ProfilePic);
    }
}

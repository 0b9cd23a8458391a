/*
 * On pickup, tells the level manager on the GamePlayManagement object to play the wallet sound,
 * then destroys the wallet.
 */
using UnityEngine;

public class WalletWCashController : MonoBehaviour
{
    public void OnPickedUp()
    {
        LV427Level2Management levelManagement = GamePlayManagement.GetInstance().GetComponent<LV427Level2Management>();
        levelManagement.OnWalletPickedUp();
        Destroy(gameObject);
    }
}

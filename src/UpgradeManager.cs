/*
 * Holds three purchasable upgrade levels (health, damage, speed) and saves each under its own
 * PlayerPrefs key. Awake publishes the component through the static instance, and Start loads the
 * saved levels, defaulting to 0. Upgrade checks the cap of 4 and asks CashManager to spend the
 * current level's cost. On success it raises and saves the level and plays a purchase sound;
 * otherwise it plays a fail sound.
 */
using UnityEngine;

public enum UpgradeType
{
   HEALTH,
   DAMAGE,
   SPEED
}

public class UpgradeManager : MonoBehaviour
{
   public static UpgradeManager instance;

   /// <summary>
   /// Cost arrays are read at the current level only while it is below 4, so four entries cover
   /// every purchase. Amount arrays are read at levels 0 to 4, so they need five.
   /// </summary>
   public int[] healthCosts;
   public int[] extraHealthAmounts;
   public int[] damageCosts;
   public int[] extraDamageAmounts;
   public int[] speedCosts;
   public float[] extraSpeedAmounts;

   [HideInInspector] public int healthUpgrade;
   [HideInInspector] public int damageUpgrade;
   [HideInInspector] public int speedUpgrade;

   public int healthUpgradeAmount
   {
      get
      {
         return extraHealthAmounts[healthUpgrade];
      }
   }

   public int damageUpgradeAmount
   {
      get
      {
         return extraDamageAmounts[damageUpgrade];
      }
   }

   public float speedUpgradeAmount
   {
      get
      {
         return extraSpeedAmounts[speedUpgrade];
      }
   }

   void Awake ()
   {
      instance = this;
   }

   void Start ()
   {
      healthUpgrade = PlayerPrefs.GetInt ("healthUpgrade", 0);
      damageUpgrade = PlayerPrefs.GetInt ("damageUpgrade", 0);
      speedUpgrade = PlayerPrefs.GetInt ("speedUpgrade", 0);
   }

   public bool Upgrade (UpgradeType a_type)
   {
      switch (a_type)
      {
         case UpgradeType.HEALTH:
            // The cap is checked first, so at level 4 the cost lookup and SpendCash are skipped
            // and healthCosts[4] is never read.
            if (healthUpgrade < 4 && CashManager.instance.SpendCash (healthCosts[healthUpgrade]))
            {
               healthUpgrade++;
               PlayerPrefs.SetInt ("healthUpgrade", healthUpgrade);
               AudioController.Play ("UI_Purchase");
               return true;
            }
            AudioController.Play ("UI_Fail");
            return false;
         case UpgradeType.DAMAGE:
            if (damageUpgrade < 4 && CashManager.instance.SpendCash (damageCosts[damageUpgrade]))
            {
               damageUpgrade++;
               PlayerPrefs.SetInt ("damageUpgrade", damageUpgrade);
               AudioController.Play ("UI_Purchase");
               return true;
            }
            AudioController.Play ("UI_Fail");
            return false;
         case UpgradeType.SPEED:
            if (speedUpgrade < 4 && CashManager.instance.SpendCash (speedCosts[speedUpgrade]))
            {
               speedUpgrade++;
               PlayerPrefs.SetInt ("speedUpgrade", speedUpgrade);
               AudioController.Play ("UI_Purchase");
               return true;
            }
            AudioController.Play ("UI_Fail");
            return false;
         default:
            return false;
      }
   }
}

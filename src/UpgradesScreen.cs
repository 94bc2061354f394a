/*
 * Shows the upgrade state held by UpgradeManager.instance and passes purchase buttons on to it.
 * Start sets five icons per stat, then either the next cost or the fully-upgraded marker at level
 * 4. Each Upgrade* handler calls UpgradeManager.Upgrade and, only on success, refreshes the same
 * widgets for that one stat.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradesScreen : MonoBehaviour
{
   public GameObject[] healthUpgradeIcons;
   public GameObject[] damageUpgradeIcons;
   public GameObject[] speedUpgradeIcons;

   public Text healthCost;
   public Text damageCost;
   public Text speedCost;

   public GameObject healthUpgradeButton;
   public GameObject healthFullyUpgraded;
   public GameObject damageUpgradeButton;
   public GameObject damageFullyUpgraded;
   public GameObject speedUpgradeButton;
   public GameObject speedFullyUpgraded;

   void Start ()
   {
      // Icon a is on when a <= level, so level 0 already shows icon 0 and level 2 shows icons 0 to
      // 2. Each icon array therefore needs five entries.
      for (int a = 0; a < 5; ++a)
      {
         if (a <= UpgradeManager.instance.healthUpgrade)
         {
            healthUpgradeIcons[a].SetActive (true);
         }
         else
         {
            healthUpgradeIcons[a].SetActive (false);
         }

         if (a <= UpgradeManager.instance.damageUpgrade)
         {
            damageUpgradeIcons[a].SetActive (true);
         }
         else
         {
            damageUpgradeIcons[a].SetActive (false);
         }

         if (a <= UpgradeManager.instance.speedUpgrade)
         {
            speedUpgradeIcons[a].SetActive (true);
         }
         else
         {
            speedUpgradeIcons[a].SetActive (false);
         }
      }

      // Cost text is set only below the cap of 4, where costs[level] exists; at the cap the label
      // keeps whatever text it already had.
      if (UpgradeManager.instance.healthUpgrade < 4)
      {
         healthCost.text = UpgradeManager.instance.healthCosts[UpgradeManager.instance.healthUpgrade].ToString ();
      }
      if (UpgradeManager.instance.damageUpgrade < 4)
      {
         damageCost.text = UpgradeManager.instance.damageCosts[UpgradeManager.instance.damageUpgrade].ToString ();
      }
      if (UpgradeManager.instance.speedUpgrade < 4)
      {
         speedCost.text = UpgradeManager.instance.speedCosts[UpgradeManager.instance.speedUpgrade].ToString ();
      }

      // At level 4 the button is hidden and the fully-upgraded object is shown; below it, neither
      // object is touched here.
      if (UpgradeManager.instance.healthUpgrade >= 4)
      {
         healthUpgradeButton.SetActive (false);
         healthFullyUpgraded.SetActive (true);
      }

      if (UpgradeManager.instance.damageUpgrade >= 4)
      {
         damageUpgradeButton.SetActive (false);
         damageFullyUpgraded.SetActive (true);
      }

      if (UpgradeManager.instance.speedUpgrade >= 4)
      {
         speedUpgradeButton.SetActive (false);
         speedFullyUpgraded.SetActive (true);
      }
   }

   public void UpgradeDamage ()
   {
      if (UpgradeManager.instance.Upgrade (UpgradeType.DAMAGE))
      {
         // damageUpgrade has already been incremented, so this lights the icon for the new level;
         // going from 1 to 2, for example, turns on icon 2.
         damageUpgradeIcons[UpgradeManager.instance.damageUpgrade].SetActive (true);
         if (UpgradeManager.instance.damageUpgrade >= 4)
         {
            damageUpgradeButton.SetActive (false);
            damageFullyUpgraded.SetActive (true);
         }
         else
         {
            // Shows the price of the next level, read after the increment.
            damageCost.text = UpgradeManager.instance.damageCosts[UpgradeManager.instance.damageUpgrade].ToString ();
         }
      }
   }

   public void UpgradeSpeed ()
   {
      if (UpgradeManager.instance.Upgrade (UpgradeType.SPEED))
      {
         // Same flow as UpgradeDamage, applied to the speed widgets.
         speedUpgradeIcons[UpgradeManager.instance.speedUpgrade].SetActive (true);
         if (UpgradeManager.instance.speedUpgrade >= 4)
         {
            speedUpgradeButton.SetActive (false);
            speedFullyUpgraded.SetActive (true);
         }
         else
         {
            speedCost.text = UpgradeManager.instance.speedCosts[UpgradeManager.instance.speedUpgrade].ToString ();
         }
      }
   }

   public void UpgradeHealth ()
   {
      if (UpgradeManager.instance.Upgrade (UpgradeType.HEALTH))
      {
         // Same flow for health: the new level's icon lights, then either the maxed state or the
         // next cost is shown.
         healthUpgradeIcons[UpgradeManager.instance.healthUpgrade].SetActive (true);
         if (UpgradeManager.instance.healthUpgrade >= 4)
         {
            healthUpgradeButton.SetActive (false);
            healthFullyUpgraded.SetActive (true);
         }
         else
         {
            healthCost.text = UpgradeManager.instance.healthCosts[UpgradeManager.instance.healthUpgrade].ToString ();
         }
      }
   }
}

/*
 * Opens the URL held in urlToOpen through Application.OpenURL when UrlToOpen is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class URLOpener : MonoBehaviour
{
   public string urlToOpen;

   public void UrlToOpen()
   {
      Application.OpenURL(urlToOpen);
   }
}

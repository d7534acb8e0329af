/*
 * Fills a scroll area with ten localized PvP FAQ entries, keys str_faq_pvp_1 to str_faq_pvp_10,
 * stacked 110 units apart. It then sizes the scroll to hold them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PvpFAQ : Window
{
    public Text title;
    public Image scroll;


    public override IEnumerator Initialize()
    {
        yield return StartCoroutine(base.Initialize());

        GameObject faqElemPrefab = (GameObject)Resources.Load("Prefabs/pvp/pvpFAQElem");
        title.text = Localization.localize("str_instructions");

        for (int i = 1; i <= 10; i++)
        {
            GameObject faqElem = Instantiate(faqElemPrefab);
            faqElem.transform.SetParent(scroll.gameObject.transform, false);

            Image background = faqElem.GetComponent<Image>();
            // Entry i sits at -110*(i+0.5)-10, so i=1 lands at -175 and i=10 at -1165. Odd entries
            // get a transparent background so the rows alternate.
            background.rectTransform.anchoredPosition = new Vector2(0, -110 * (i + 0.5f) - 10);

            if (i % 2 > 0)
                background.color = new Color(1f, 1f, 1f, 0f);

            Text text = faqElem.transform.FindChild("text").GetComponent<Text>();

            text.text = Localization.localize("str_faq_pvp_" + i.ToString());
        }
        scroll.rectTransform.sizeDelta = new Vector2(scroll.rectTransform.rect.width, 64 + 10 * 110 + 1);

        yield return null;
    }
}

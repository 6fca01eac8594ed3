/*
 * Drives the secrets panel of the level-completed screen. Init shows the secrets count, finds this
 * level's entry and decides whether a letter is offered. The Open and Close methods set two
 * animator bools so that at most one paper is shown at a time. DocumentActive tells whether a
 * paper is open, and LevelCompleted reads it to route clicks and to block highlighting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    public class LevelCompletedSecrets : MonoBehaviour
    {
        [SerializeField]
        private Animator paperAnimator;

        [SerializeField]
        private Text secretText;

        [SerializeField]
        private GameObject letterMenuItem;

        [SerializeField]
        private GameObject letter;

        [SerializeField]
        private Material letterMat;

        [SerializeField]
        private Material reportMat;

        [SerializeField]
        private List<LevelCompletedItems> levelCompletedItems;

        public bool DocumentActive { get; private set; }

        void Start()
        {
        
        }
        
        void Update()
        {
        
        }

        public void Init(string level, int secretFound, int secretCount)
        {
            secretText.text = "Secrets found: " + secretFound + "/" + secretCount;
            // Init expects an entry whose level matches; the first match is used.
            LevelCompletedItems levelItems = levelCompletedItems.Find(i => i.level == level);
            // The pref under safeVar is a bool string that defaults to "False". bool.Parse accepts
            // True or False in any letter case and throws on other text. True shows the letter and
            // its menu item.
            if(bool.Parse(PlayerPrefs.GetString(levelItems.safeVar, bool.FalseString)))
            {
                // Textures are set on shared Materials, so every renderer using letterMat or
                // reportMat shows them.
                letterMat.SetTexture("_MainTex", levelItems.letterTexture);
                letter.SetActive(true);
                letterMenuItem.SetActive(true);
            }
            else
            {
                letter.SetActive(false);
                letterMenuItem.SetActive(false);
            }
            // The report texture is set whether or not the letter is offered.
            reportMat.SetTexture("_MainTex", levelItems.reportTexture);
            DocumentActive = false;
        }

        public void CloseAll()
        {
            DocumentActive = false;
            paperAnimator.SetBool("Report", false);
            paperAnimator.SetBool("Letter", false);
        }

        public void OpenReport()
        {
            DocumentActive = true;
            paperAnimator.SetBool("Report", true);
            paperAnimator.SetBool("Letter", false);
        }

        public void OpenLetter()
        {
            DocumentActive = true;
            paperAnimator.SetBool("Report", false);
            paperAnimator.SetBool("Letter", true);
        }
    }
}

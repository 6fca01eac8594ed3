/*
 * Plays a named video clip on a projector and flickers the beam and canvas materials while it
 * runs. Play looks up the clip, shows the beam and canvas, and prepares the VideoPlayer.
 * ClipLoaded starts playback once preparation completes, and EndOfClip calls Stop when the clip
 * reaches its end. While active, Update eases the _TintColor alpha of both materials toward a
 * random target within alphaRange, and picks a new target once the canvas alpha comes within 0.01
 * of it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Metro2
{
    [System.Serializable]
    public class VideoClipData
    {
        public string name;
        public VideoClip clip;
    }

    public class ProjectorHandler : MonoBehaviour
    {
        [SerializeField]
        GameObject projectorBeam;
        [SerializeField]
        GameObject projectorCanvas;

        [SerializeField]
        Material projectorBeamMat;
        [SerializeField]
        Material projectorCanvasMat;

        /// <summary>
        /// x is the lower and y the upper bound passed to Random.Range for each alpha target.
        /// </summary>
        [SerializeField]
        Vector2 alphaRange;
        [SerializeField]
        float effectSpeed;

        [SerializeField]
        VideoPlayer videoPlayer;
        [SerializeField]
        List<VideoClipData> videoClips;

        float desiredAlpha;

        public bool isActive { get; private set; }

        private void Start()
        {
            isActive = false;
            projectorBeam.SetActive(false);
            projectorCanvas.SetActive(false);
            desiredAlpha = Random.Range(alphaRange.x, alphaRange.y);
        }

        private void Update()
        {
            if(isActive)
            {
                Color c = projectorBeamMat.GetColor("_TintColor");
                // Eases by deltaTime times effectSpeed. For example, alpha 0.2, target 0.6, speed
                // 5 and deltaTime 0.02 give a factor of 0.1, so the new alpha is 0.24.
                c = new Color(c.r, c.g, c.b, Mathf.Lerp(c.a, desiredAlpha, Time.deltaTime * effectSpeed));
                projectorBeamMat.SetColor("_TintColor", c);

                c = projectorCanvasMat.GetColor("_TintColor");                
                c = new Color(c.r, c.g, c.b, Mathf.Lerp(c.a, desiredAlpha, Time.deltaTime * effectSpeed));
                projectorCanvasMat.SetColor("_TintColor", c);     

                // Only the canvas material's alpha decides when a new target is rolled.
                if(Mathf.Abs(c.a - desiredAlpha) < 0.01f)
                {
                    desiredAlpha = Random.Range(alphaRange.x, alphaRange.y);
                }
            }   
        }

        public void Play(string name)
        {
            // Ignored while a clip is active; Stop has to run before another clip can play.
            if (isActive)
                return;

            var clipData = videoClips.Find(i => i.name == name);
            // An unknown name leaves everything unchanged.
            if (clipData == null)
                return;

            isActive = true;
            projectorBeam.SetActive(true);
            projectorCanvas.SetActive(true);

            videoPlayer.clip = clipData.clip;
            videoPlayer.Prepare();
            // ClipLoaded removes this handler again, so it runs once per Play.
            videoPlayer.prepareCompleted += ClipLoaded;
        }

        private void ClipLoaded(VideoPlayer source)
        {
            videoPlayer.prepareCompleted -= ClipLoaded;
            videoPlayer.Play();
            // EndOfClip removes this handler, so each playback holds a single subscription.
            videoPlayer.loopPointReached += EndOfClip;
        }

        private void EndOfClip(VideoPlayer source)
        {
            videoPlayer.loopPointReached -= EndOfClip;
            Stop();
        }

        /// <summary>
        /// Also runs at clip end. Material alpha is left where it is, so the next Play starts the
        /// fade from that value. A clip still preparing is not started once it is ready.
        /// </summary>
        public void Stop()
        {
            isActive = false;
            videoPlayer.prepareCompleted -= ClipLoaded;
            if (videoPlayer.isPlaying)
                videoPlayer.Stop();
            projectorBeam.SetActive(false);
            projectorCanvas.SetActive(false);
        }
    }
}

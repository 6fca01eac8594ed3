// Audio, screen and UI effects, the PlayMaker actions and the small components, through the menu and Level1.
using System.Globalization;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Metro2.Enemies;
using Metro2.Example;
using Metro2.Level;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Metro2.Tests
{
    /// <summary>
    /// Drives Level1 and the menu scene through scripted Play commands and checks audio sources,
    /// overlay images, UI text, materials and the lines written to Play.output. Each test starts
    /// its scene with Level, Menu or Play.Start and moves simulated time on with "wait" commands,
    /// so every timed assertion is a window around when an effect should have started or ended.
    /// Many tests take Mark before an action and pass it to Count, so only the log lines written
    /// after that point are counted. Objects are looked up by name through Named and Live, and most
    /// tests end with Play.NoErrors.
    /// </summary>
    public class EffectsTests
    {
        /// <summary>Level1 three seconds in (the pistol drawn), its enemies held back from the first frame.</summary>
        private static void Level(params (string key, int value)[] prefs)
        {
            Play.Start(Scenes.Levels[0], prefs);
            Play.Do("wait 0.1");
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
            // The 2.9 here and the 0.1 above make the three seconds; aggro is switched off between
            // them, so enemies are held back from early on.
            Play.Do("wait 2.9");
        }

        private static void Menu(params (string key, int value)[] prefs)
        {
            // FirstStart is always appended as 0 after the caller's prefs, so every menu test
            // starts with that preference the same.
            Play.Start(Scenes.Menu, prefs.Append(("FirstStart", 0)).ToArray());
            Play.GrantStorage();
            Play.Do("wait 1");
        }

        /// <summary>
        /// Matches on the exact object name; T only chooses which component of that object comes
        /// back.
        /// </summary>
        private static T Named<T>(string name) where T : Component => Play.Find<T>(c => c.name == name);

        /// <summary>
        /// Gives every transform with that name as its GameObject; callers pass names such as
        /// "WoodImpact(Clone)" to find spawned copies.
        /// </summary>
        private static GameObject[] Live(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray();

        /// <summary>Aims from the head (as `status` tells), pulls the trigger and lets the shot fly.</summary>
        private static void Shoot(Component target)
        {
            Vector2 a = Status.AimAt(target.transform.position);
            // InvariantCulture keeps the decimal point a dot whatever the machine's culture, so an
            // aim of 12.5 is sent as "12.5", never "12,5".
            Play.Do(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", a.x, a.y), "click", "wait 0.3");
        }

        /// <summary>
        /// Cuts the output at the given offset, splits it into lines and counts those equal to the
        /// line after TrimEnd, which drops a trailing "\r" or spaces; with output "x\n[sound] A
        /// (B)\r\n" and from 0, Count("[sound] A (B)") is 1.
        /// </summary>
        private static int Count(string line, int from = 0) => Play.output.ToString().Substring(from).Split('\n').Count(l => l.TrimEnd() == line);

        /// <summary>
        /// The output's current length; passed to Count it leaves out every line logged before this
        /// point.
        /// </summary>
        private static int Mark => Play.output.ToString().Length;

        private static AudioSource Global => AudioHandler.instance.globalAudioSource;

        // Audio

        [Fact]
        public void TheAudioHandlerPlaysAUnitOnItsOwnSourceTheOwnersAPooledLocalOneOrTheGlobalOne()
        {
            Level();
            AudioHandler audio = AudioHandler.instance;
            AudioSource ambience = Named<AudioSource>("Ambience");
            GameObject crate = Play.Find<AmmoCrate>().gameObject;
            int mark = Mark;
            audio.PlayOneShot("Level1Music");
            // Asked with no owner, the music unit is logged on its own source, the one named
            // Music.
            Assert.Equal(1, Count("[sound] Level1Music (Music)", mark));
            audio.Play("DogBark");
            Assert.Equal("DogBark", Global.clip.name);
            audio.Play("TargetHit", ambience.gameObject);
            Assert.Equal("TargetHit", ambience.clip.name);
            audio.Play("CrateBreak", crate);
            // The crate is given as owner, yet the test expects the clip on the global source.
            Assert.Equal("CrateBreak", Global.clip.name);
            // The third argument true asks for a pooled local source, which the next lines find by
            // position and by the log.
            audio.PlayOneShot("CrateBreak", crate, true);
            // Several pooled copies may exist; only the one sounding now is taken.
            GameObject local = Live("LocalAudioSource(Clone)").Single(s => s.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(crate.transform.position, local.transform.position);
            Assert.Equal(1, Count("[sound] CrateBreak (LocalAudioSource(Clone))", mark));
            Play.Do("wait 1.3");
            Assert.False(local.activeSelf);
            // After 1.3 seconds the copy must be inactive and back under the pool manager, that
            // is, returned to the pool rather than destroyed.
            Assert.Same(PoolManager.instance.transform, local.transform.parent);
            Play.NoErrors();
        }

        [Fact]
        public void PauseResumeAndStopActOnTheUnitsSourceTheOwnersSourceOrTheGivenOne()
        {
            Level();
            AudioHandler audio = AudioHandler.instance;
            AudioSource music = Named<AudioSource>("Music"), ambience = Named<AudioSource>("Ambience");
            audio.Pause("Level1Music");
            // The playback time at the pause; after the half-second paused wait and half a second
            // of play, Resume must have continued from here, giving at + 0.5 within 0.1.
            float at = music.time;
            Play.Do("wait 0.5");
            Assert.False(music.isPlaying);
            audio.Resume("Level1Music");
            Play.Do("wait 0.5");
            Assert.InRange(music.time, at + 0.4f, at + 0.6f);
            audio.Stop("Level1Music");
            audio.Pause("TunnelWind", ambience.gameObject);
            Assert.False(music.isPlaying || ambience.isPlaying);
            audio.Resume("TunnelWind", ambience.gameObject);
            Assert.True(ambience.isPlaying);
            audio.Stop("TunnelWind", ambience.gameObject);
            // From here the source is given directly instead of a unit name.
            audio.Play("DogBark", Global);
            audio.Pause(Global);
            Assert.False(ambience.isPlaying || Global.isPlaying);
            audio.Resume(Global);
            Assert.True(Global.isPlaying);
            audio.Stop(Global);
            Assert.False(Global.isPlaying);
            Play.NoErrors();
        }

        [Fact]
        public void PlayOneAfterAnotherStartsTheSecondAtTheFirstsEndCrossfadeHandsOverEvenFromASilentSourceAndStopGlobalStops()
        {
            Level();
            AudioHandler audio = AudioHandler.instance;
            AudioSource music = Named<AudioSource>("Music"), ambience = Named<AudioSource>("Ambience");
            int mark = Mark;
            audio.PlayOneAfterAnother("CrateBreak", "TargetHit", Global, ambience);
            Assert.Equal(1, Count("[sound] CrateBreak (AudioHandler)", mark));
            Play.Do("wait 0.8");
            // Not started by 0.8 seconds but started by 1.2, so the second clip begins when the
            // first one ends, inside that window.
            Assert.Equal(0, Count("[sound] TargetHit (Ambience)", mark));
            Play.Do("wait 0.4");
            Assert.Equal(1, Count("[sound] TargetHit (Ambience)", mark));
            audio.Crossfade(music, ambience, "TunnelWind", 2f);
            Play.Do("wait 1");
            // Halfway through the two-second crossfade both volumes sit near 0.5.
            Assert.InRange(music.volume, 0.4f, 0.6f);
            Assert.InRange(ambience.volume, 0.4f, 0.6f);
            Play.Do("wait 1.3");
            // Past the fade's end the old source is stopped and the new one at full volume.
            Assert.False(music.isPlaying);
            Assert.InRange(ambience.volume, 0.95f, 1.05f);
            // Music is already stopped here, so this fades in Global from a silent source; the
            // later range tops out at 1 so the volume never overshoots.
            audio.Crossfade(music, Global, "DogBark", 1f);
            Play.Do("wait 0.5");
            Assert.InRange(Global.volume, 0.4f, 0.6f);
            Play.Do("wait 0.6");
            Assert.InRange(Global.volume, 0.95f, 1f);
            audio.Play("DogBark");
            audio.StopGlobal();
            Assert.False(Global.isPlaying);
            Play.NoErrors();
        }

        [Fact]
        public void AVoiceoverKeepsOthersBackForItsCooldownAndNoneIsHeardWithTheVoiceoverPreferenceOff()
        {
            // Run once with the voiceover preference on (1) and once off (0); Count of the first
            // voiceover must equal that value.
            foreach (int on in new[] { 1, 0 })
            {
                Level(("Voiceover", on));
                int mark = Mark;
                AudioHandler.instance.PlayVoiceover("Headshot", 5f);
                AudioHandler.instance.PlayVoiceover("Reload", 5f);
                AudioHandler.instance.PlayVoiceover("KillZombie", 5f, 0.5f);
                Play.Do("wait 1");
                Assert.Equal(on, Count("[sound] Headshot (AudioHandler)", mark));
                // Reload and KillZombie come inside the first one's five-second cooldown, so
                // neither is heard in either pass.
                Assert.Equal(0, Count("[sound] Reload (AudioHandler)", mark) + Count("[sound] KillZombie (AudioHandler)", mark));
            }
            Play.NoErrors();
        }

        [Fact]
        public void TheMenusMusicFadesInAtStartFadesOutWhileTheProjectorShowsAFilmAndComesBackAfter()
        {
            Menu();
            AudioSource music = Named<AudioSource>("BackgroundMusic");
            Assert.Equal("MenuMusic", music.clip.name);
            // Menu has already waited one second, so the fade-in is about halfway.
            Assert.InRange(music.volume, 0.3f, 0.7f);
            Play.Do("wait 1.5");
            Assert.Equal(1f, music.volume);
            // Clicking at this aim starts the projector film, which the projector test below also
            // uses.
            Play.Do("aim 50 25", "click", "wait 1");
            Assert.InRange(music.volume, 0.3f, 0.7f);
            Play.Do("wait 1.5");
            Assert.False(music.isPlaying);
            // The film runs about thirty seconds, after which the music must be playing again.
            Play.Do("wait 30");
            Assert.True(music.isPlaying);
            Play.NoErrors();
        }

        [Fact]
        public void SoundEffectsPlayOnAHitAndAtTheirRepeatTime()
        {
            Level();
            // Counted over the whole output: one rumble within the first three seconds, and a
            // second only after its repeat time, checked thirteen seconds on.
            Assert.Equal(1, Count("[sound] DistantRumble (DistantTrain)"));
            int mark = Mark;
            Play.Do("click", "wait 0.3");
            // The shot's shell sound comes on a pooled local source after a delay between 0.3 and
            // 1.3 seconds, not at the click.
            Assert.Equal(0, Count("[sound] ShellDrop (LocalAudioSource(Clone))", mark));
            Play.Do("wait 1");
            Assert.Equal(1, Count("[sound] ShellDrop (LocalAudioSource(Clone))", mark));
            Play.Do("wait 13");
            Assert.Equal(2, Count("[sound] DistantRumble (DistantTrain)"));
            Play.NoErrors();
        }

        [Fact]
        public void PlaySoundAndRandomSoundStartStartTheirSourcesWithTheLevel()
        {
            Level();
            PlaySound ambience = Play.Find<PlaySound>();
            AudioSource source = ambience.GetComponent<AudioSource>(), fan = Named<AudioSource>("VentFan");
            Assert.True(source.isPlaying && source.loop && fan.isPlaying);
            Assert.Equal("TunnelWind", source.clip.name);
            // The fan's playback position must lead the game clock by 0.01 to 4 seconds.
            Assert.InRange(fan.time - Time.time, 0.01f, 4f);
            int mark = Mark;
            ambience.Play();
            // Play on a source that is already playing logs nothing new, while PlayOneShot below
            // does.
            Assert.Equal(0, Count("[sound] TunnelWind (Ambience)", mark));
            ambience.Pause();
            Assert.False(source.isPlaying);
            ambience.PlayOneShot();
            Assert.Equal(1, Count("[sound] TunnelWind (Ambience)", mark));
            ambience.Stop();
            Assert.False(source.isPlaying);
            Play.NoErrors();
        }

        // Screen and UI effects

        [Fact]
        public void ANamedFadeTellsWhenTheScreenIsCoveredAndWhenItEndsAndRefusesAnotherMeanwhile()
        {
            Level();
            ScreenOverlayHandler overlay = Named<ScreenOverlayHandler>("Main Camera");
            Image image = Build.Get<Image>(overlay, "overlayImage");
            int covered = 0, finished = 0;
            overlay.OnScreenFadedOut += (s, e) => covered++;
            overlay.OnFadeFinished += (s, e) => finished++;
            // An unknown fade name is refused, and so is a second fade while FadeInOut is running.
            Assert.False(overlay.FadeScreen("NoSuchFade"));
            Assert.True(overlay.FadeScreen("FadeInOut"));
            Assert.False(overlay.FadeScreen("FadeIn"));
            Play.Do("wait 0.7");
            // At 0.7 seconds the screen is covered once and nothing has ended; by 1.5 the fade has
            // ended, the image is hidden and the intensity is back to zero.
            Assert.Equal((1, 0, true), (covered, finished, image.gameObject.activeSelf));
            Play.Do("wait 0.8");
            Assert.Equal((1, 1, false), (covered, finished, image.gameObject.activeSelf));
            Assert.Equal(0f, overlay.currentIntensity);
            Play.NoErrors();
        }

        [Fact]
        public void InComfortModeTheComfortImageCoversTheKillAndLocksTheActionPlayersOverlay()
        {
            Play.Start(Scenes.Levels[0], ("Mode", 1));
            PlayersHandler players = Play.Find<PlayersHandler>();
            // Waits up to thirty seconds for the action player to appear, checking once a second.
            for (int i = 0; i < 30 && !players.actionPlayerObject.activeSelf; i++)
                Play.Do("wait 1");
            Play.Do("wait 0.5");
            ScreenOverlayHandler overlay = Named<ScreenOverlayHandler>("ActionCamera");
            Image image = Build.Get<Image>(overlay, "overlayImage");
            Assert.Equal(("ComfortModeDeath", 1f), (image.sprite.name, image.color.a));
            // In this mode the overlay is locked: disable is set and a new fade is refused.
            Assert.True(overlay.disable);
            Assert.False(overlay.FadeScreen("FadeInFast"));
            Play.NoErrors();
        }

        [Fact]
        public void ABloodImpactCloseToTheHeadSplattersTheViewAndAFarOneNever()
        {
            Level();
            ScreenOverlayHandler overlay = Named<ScreenOverlayHandler>("Main Camera");
            int splatters = 0;
            // Counts only fades that ended on the blood splatter sprite, so other fades finishing
            // add nothing.
            overlay.OnFadeFinished += (s, e) => splatters += Build.Get<Image>(overlay, "overlayImage").sprite.name == "BloodSplatter" ? 1 : 0;
            GameObject blood = PoolManager.instance.pool.Select(p => p.prefab).First(p => p.name == "BloodImpact");
            Transform head = Camera.main.transform;
            // A close one splatters by chance (30 in 100): tried until one does, then far ones.
            for (int i = 0, far = 0; far < 6 && i < 20; i++)
            {
                // One metre away until a splatter has happened, then 5, 6 and on to 10 metres,
                // since far++ gives the old value; for example a splatter on the third try sends
                // tries four to nine out at 5 to 10 metres and ends the loop when far reaches 6.
                float distance = splatters == 0 ? 1f : 5f + far++;
                ProjectileImpactSpawner.instance.CreateImpactEffect(blood, head.position + head.forward * distance, Quaternion.identity, 0.5f);
                Play.Do("wait 0.9");
            }
            // Exactly one: the close impact splattered and none of the six far ones did.
            Assert.Equal(1, splatters);
            Play.NoErrors();
        }

        [Fact]
        public void TheTutorialHintFadesInAndAFadeAskedForWhileItIsBusyWaitsItsTurn()
        {
            Level();
            Text hint = Named<Text>("TutorialHint");
            Assert.Equal("PULL THE TRIGGER TO SHOOT", hint.text);
            Assert.InRange(hint.color.a, 0.9f, 1f);
            UIEffectsHandler.instance.CreateUIEffect(UIEffectTypes.FadeInOut, hint, "HintFadeOut", false);
            // Asked for while the fade-out is running, so it must wait its turn: alpha is low at
            // 0.45 seconds and full again by 1.3.
            UIEffectsHandler.instance.CreateUIEffect(UIEffectTypes.FadeInOut, hint, "HintFadeIn", false);
            Play.Do("wait 0.45");
            Assert.InRange(hint.color.a, 0f, 0.3f);
            Play.Do("wait 0.85");
            Assert.InRange(hint.color.a, 0.9f, 1f);
            Play.NoErrors();
        }

        [Fact]
        public void AFadeOutEndsOnItsCurvesLastValueAndDisablesTheElementAndItsCanvasWhenAsked()
        {
            Level();
            Text hint = Named<Text>("TutorialHint");
            Canvas canvas = hint.GetComponentInParent<Canvas>();
            UIEffectsHandler.instance.CreateUIEffect(UIEffectTypes.FadeInOut, hint, "HintFadeOut", true);
            Play.Do("wait 0.7");
            // With disable set to true, the fade ends at alpha 0 and turns off both the text and
            // its canvas's object.
            Assert.Equal((0f, false), (hint.color.a, hint.enabled));
            Assert.False(canvas.gameObject.activeSelf);
            Play.NoErrors();
        }

        [Fact]
        public void TheLoadingTextTypesOneLetterAtATimeWithItsSoundAndFadesBeforeTheLevel()
        {
            Menu();
            // Menu's one second plus these four; this aim and click start loading the level, as
            // the projector test also shows.
            Play.Do("wait 4", "aim 0 -35", "click", "wait 1.5");
            Text loading = Named<Text>("LoadingText");
            // At 1.5 seconds only part of the text is typed; by 3 seconds all ten characters of
            // "LOADING..." are shown, each with one typewriter sound.
            Assert.InRange(loading.text.Length, 2, 8);
            Play.Do("wait 1.5");
            Assert.Equal(("LOADING...", 1f), (loading.text, loading.color.a));
            Assert.Equal(10, Count("[sound] Typewriter (LoadingText)"));
            Play.Do("wait 1.6");
            // After the typing the text fades before the level appears.
            Assert.InRange(loading.color.a, 0f, 0.5f);
            Play.NoErrors();
        }

        [Fact]
        public void TheLogShowsEachMessageOnItsOwnLineUntilItExpires()
        {
            Level();
            Text log = Named<Text>("LogText");
            LogHandler.instance.AddMessage("+8 shotgun shell", 3f);
            Play.Do("wait 1");
            LogHandler.instance.AddMessage("Secret found", 1f);
            // Messages are joined by newlines in the order added.
            Assert.Equal("+8 shotgun shell\nSecret found", log.text);
            Play.Do("wait 1.2");
            // Each expires on its own timer: the one-second message added at 1 is gone at 2.2, the
            // three-second one at 3.2.
            Assert.Equal("+8 shotgun shell", log.text);
            Play.Do("wait 1");
            Assert.Equal("", log.text);
            Play.NoErrors();
        }

        [Fact]
        public void WhileTheControllerIsAwayItsMessageShowsOneOfTheHints()
        {
            Level();
            Play.Do("disconnect");
            Text hint = Named<Text>("HintText");
            // The shown text must be one of the entries in the component's hints list, read
            // through Build.Get.
            Assert.Contains(hint.text, Build.Get<System.Collections.Generic.List<string>>(hint.GetComponent<HintHandler>(), "hints"));
            Play.Do("connect");
            Assert.False(hint.gameObject.activeInHierarchy);
            Play.NoErrors();
        }

        [Fact]
        public void TheProjectorPlaysTheClickedFilmFlickeringUntilItsEndAndStopsWhenALevelLoads()
        {
            Menu();
            ProjectorHandler projector = Play.Find<ProjectorHandler>();
            GameObject beam = Build.Get<GameObject>(projector, "projectorBeam");
            Material canvas = Build.Get<Material>(projector, "projectorCanvasMat");
            Assert.False(beam.activeSelf);
            Play.Do("aim 50 25", "click", "wait 1.5");
            // Clicking the projector starts the film once, logged on the Projector object, with
            // the beam turned on.
            Assert.True(projector.isActive && beam.activeSelf && Count("[video] CreditsVideo (Projector)") == 1);
            float alpha = canvas.GetColor("_TintColor").a;
            Assert.InRange(alpha, 0.45f, 0.95f);
            Play.Do("wait 0.5");
            // The tint alpha stays within 0.45 to 0.95 but changes within half a second, which is
            // the flicker.
            Assert.NotEqual(alpha, canvas.GetColor("_TintColor").a);
            Play.Do("wait 29");
            // About thirty-one seconds after the click the film has ended and the beam is off.
            Assert.False(projector.isActive || beam.activeSelf);
            Play.Do("aim 45 -10", "click", "wait 1");
            Assert.True(projector.isActive);
            // Starting the level load stops the running film and turns off the beam.
            Play.Do("aim 0 -35", "click", "wait 1.1");
            Assert.False(projector.isActive || beam.activeSelf);
            Play.NoErrors();
        }

        // The FSMs' actions

        [Fact]
        public void TheLevelsFsmFindsThePlayerFadesTheViewInAndStartsTheMusic()
        {
            Play.Start(Scenes.Levels[0]);
            Play.Do("wait 0.75");
            ScreenOverlay view = Named<ScreenOverlay>("Main Camera");
            // At 0.75 seconds the view's fade-in is about halfway and the music already plays; a
            // second later the fade has ended.
            Assert.InRange(view.intensity, 0.4f, 0.6f);
            Assert.True(Named<AudioSource>("Music").isPlaying);
            Play.Do("wait 1");
            Assert.Equal(0f, view.intensity);
            // The FSM's Players variable must hold the players handler's own object.
            Assert.Same(Play.Find<PlayersHandler>().gameObject, Named<PlayMakerFSM>("LevelFSM").FsmVariables.Find<FsmGameObject>("Players").Value);
            Play.NoErrors();
        }

        [Fact]
        public void AnAudioEventStatePausesResumesStopsOrPlaysAUnitAndStopsItOnExitWhenAsked()
        {
            Level();
            PlayMakerFSM fsm = Named<PlayMakerFSM>("LevelFSM");
            AudioSource music = Named<AudioSource>("Music");
            // Runs one audio event state on the level FSM and reports whether the music source
            // plays afterwards; stopOnExit is set only for Play.
            System.Func<string, AudioEvent, bool> run = (unit, e) =>
            {
                fsm.RunState(new pmcaAudioEvent { bankUnit = unit, audioEvent = e, stopOnExit = e == AudioEvent.Play });
                return music.isPlaying;
            };
            Assert.False(run("Level1Music", AudioEvent.Pause));
            Assert.True(run("Level1Music", AudioEvent.Resume));
            Assert.False(run("Level1Music", AudioEvent.Stop));
            int mark = Mark;
            run("TutorialComplete", AudioEvent.PlayOneShot);
            Assert.Equal(1, Count("[sound] TutorialComplete (AudioHandler)", mark));
            Assert.True(run("Level1Music", AudioEvent.Play));
            // Leaving the state that played the music stops it because stopOnExit was set.
            fsm.ExitState();
            Assert.False(music.isPlaying);
            Play.NoErrors();
        }

        [Fact]
        public void TheCrosshairFsmHidesTheDotOutsideTheGunsCrosshairStatesAndFollowsAGunChange()
        {
            Level();
            Image pistol = Named<Image>("Dot");
            Assert.Equal(1f, pistol.color.a);
            // After the shot and the "app" command the dot is hidden for a while, then shown again
            // within 1.5 seconds.
            Play.Do("aim 0 0", "click", "wait 0.4", "app", "wait 0.3");
            Assert.Equal(0f, pistol.color.a);
            Play.Do("wait 1.5");
            Assert.Equal(1f, pistol.color.a);
            // Swiping down changes the gun: the pistol dot stays hidden and the grenade
            // crosshair's dot is shown instead.
            Play.Do("swipe down", "wait 1.5");
            Assert.Equal(0f, pistol.color.a);
            Assert.Equal(1f, Play.Find<GrenadeCrosshair>().transform.Find("Dot").GetComponent<Image>().color.a);
            Play.NoErrors();
        }

        [Fact]
        public void ThePathTrackerStateRollsTheTrolleyAlongItsTrackAndEndsAtItsLastNode()
        {
            Play.Start(Scenes.Levels[0]);
            Transform trolley = Named<Transform>("MaintenanceTrolley");
            Play.Do("wait 3");
            // Three seconds in, the trolley is partway down its track and has not yet logged its
            // stop.
            Assert.InRange(trolley.position.z, 5f, 8f);
            Assert.Equal(0, Count("[fsm] TrolleyStopped"));
            Play.Do("wait 4");
            Assert.Equal(1, Count("[fsm] TrolleyStopped"));
            // By seven seconds it has stopped once at the last node and its FSM no longer runs a
            // state.
            Assert.InRange(trolley.position.z, 10.5f, 11.1f);
            Assert.False(trolley.GetComponent<PlayMakerFSM>().StateRunning);
            Play.NoErrors();
        }

        // The pool and the small components

        [Fact]
        public void ThePoolLendsAndTakesBackItsCopiesWhileOtherPrefabsAndOverflowAreMadeAndDestroyed()
        {
            Level();
            PoolManager pool = PoolManager.instance;
            ObjectPool sources = pool.pool.Find(p => p.prefab.name == "LocalAudioSource");
            // Borrows one copy more than the pool holds: the first count come from the pool, the
            // last one is made new.
            GameObject[] lent = Enumerable.Range(0, sources.count + 1).Select(i => pool.InstantiateObject(sources.prefab, Vector3.one, Quaternion.identity)).ToArray();
            Assert.All(lent.Take(sources.count), o => Assert.Contains(o, sources.pool));
            Assert.DoesNotContain(lent[sources.count], sources.pool);
            foreach (GameObject o in lent)
                pool.DestroyObject(o, 0.5f);
            // A prefab that no pool holds is made new and, below, destroyed instead of kept.
            GameObject explosion = pool.InstantiateObject(Build.Get<GameObject>(Play.Find<EnemyZombie>(), "destroyExplosion"), Vector3.one, Quaternion.identity);
            Assert.DoesNotContain(pool.pool, p => p.pool.Contains(explosion));
            pool.DestroyObject(explosion);
            Play.Do("wait 1");
            // Destroyed objects compare equal to null, so the new explosion and the overflow copy
            // are gone while the pooled copies are still there, only inactive.
            Assert.True(explosion == null && lent[sources.count] == null);
            Assert.All(lent.Take(sources.count), o => Assert.False(o == null || o.activeSelf));
            Play.NoErrors();
        }

        [Fact]
        public void LowGraphicsQualityTurnsOffTheHighQualityObjectsTheTrailsAndTheImpacts()
        {
            // Run at high (0) and low (1) graphics: objects, impacts and trails are on only in the
            // first pass.
            foreach (int low in new[] { 0, 1 })
            {
                Level(("Graphics", low));
                Assert.Equal(low == 0, Play.Find<GraphicsQualityControl>().highQualityObjects[0].activeSelf);
                Shoot(Play.Find<ShootingTarget>());
                Assert.Equal(1 - low, Live("WoodImpact(Clone)").Count(o => o.activeSelf));
                Assert.Equal(low == 0, Live("PistolBullet(Clone)").Single(o => o.activeSelf).GetComponent<TrailRenderer>().enabled);
            }
            Play.NoErrors();
        }

        [Fact]
        public void AtStartTheLevelLightsItsProbesAndAnimatesItsLamp()
        {
            Play.Start(Scenes.Levels[0]);
            Play.Do("wait 0.1");
            // The probes by the lamps are lit above the first, which the ambient lights.
            UnityEngine.Rendering.SphericalHarmonicsL2[] p = LightmapSettings.lightProbes.bakedProbes;
            // Index [0, 0] reads the red channel's first coefficient of each probe; probes 3 and 5
            // must be brighter than probe 0.
            Assert.True(p[0][0, 0] > 0.28f && p[3][0, 0] > p[0][0, 0] + 0.01f && p[5][0, 0] > p[0][0, 0] + 0.01f);
            Light lamp = Named<Light>("Lamp1");
            Assert.InRange(lamp.intensity, 0.8f, 1.2f);
            Play.Do("wait 0.1");
            // The lamp drops below half within a tenth of a second and settles near 1.2 a second
            // later.
            Assert.InRange(lamp.intensity, 0f, 0.5f);
            Play.Do("wait 1");
            Assert.Equal(1.2f, lamp.intensity, 0.15f);
            Play.NoErrors();
        }

        [Fact]
        public void TheHighlightPulsesItsMaterialWhileAnItemIsHighlightedAndHoldsWhenNone()
        {
            Menu();
            Material material = Play.Find<HighlightEffect>().highlightedMaterials[0].material;
            // Aiming at the projector highlights it, so its material alpha changes between two
            // reads.
            Play.Do("aim 50 25", "wait 0.2");
            float a = material.color.a;
            Play.Do("wait 0.2");
            Assert.NotEqual(a, material.color.a);
            Play.Do("aim 0 80", "wait 0.1");
            a = material.color.a;
            Play.Do("wait 0.3");
            // Aiming away leaves no highlighted item, and the alpha holds still.
            Assert.Equal(a, material.color.a);
            Play.NoErrors();
        }

        [Fact]
        public void EnemiesHearTheirModelsAnimationEventsAndAWalkingZombieLeavesFootprintsInTurn()
        {
            Play.Start(Scenes.Levels[0]);
            // Only the footprint handler within 40 on z is taken, the zombie walking near the
            // start.
            FootprintHandler feet = Play.Find<FootprintHandler>(f => f.transform.position.z < 40f);
            ParticleSystem left = Build.Get<ParticleSystem>(feet, "leftFootEmitter"), right = Build.Get<ParticleSystem>(feet, "rightFootEmitter");
            Play.Do("wait 3");
            // The dog's jump clip plays its sound on the dog's own source.
            Assert.Equal(1, Count("[sound] DogJump (Dog)"));
            Assert.InRange(left.particleCount, 2, 3);
            // Steps alternate with the right foot first, so the right count is always equal to the
            // left or one more.
            Assert.InRange(right.particleCount - left.particleCount, 0, 1);
            Play.Do("wait 3");
            Assert.InRange(left.particleCount, 4, 6);
            Assert.InRange(right.particleCount - left.particleCount, 0, 1);
            Play.NoErrors();
        }

        [Fact]
        public void TheSafesLetterGlintsAWhileAndAShotBarrelsBlastFlashesBriefly()
        {
            Level();
            Shoot(Play.Find<LevelSecret>());
            GameObject glint = Live("Glint(Clone)").Single();
            Play.Do("wait 4");
            // The glint from shooting the secret has been destroyed within four seconds.
            Assert.True(glint == null);
            Shoot(Play.Find<ExplosiveObject>());
            GameObject flash = Live("BarrelExplosion(Clone)").First().transform.Find("Flash").gameObject;
            Assert.True(flash.activeSelf);
            Play.Do("wait 0.5");
            // The barrel's flash child is on right after the blast and off within half a second.
            Assert.False(flash.activeSelf);
            Play.NoErrors();
        }
    }
}

/*
 * Drives client-side components inside scenes built by ClientHost.Program and advances them with
 * EngineLoop steps of chosen lengths. This lets timed behaviour (queued sounds, a teleport's hide
 * and show, a camera's approach) be checked at exact points. Each test resets the engine before
 * and after. The Engine collection keeps these tests from running in parallel with the other
 * engine-driven classes.
 */
using System;
using System.Linq;
using Glade.Audio;
using Glade.Helper;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the components that only a scene places (sounds, on-screen log), through the client's Title scene.
    /// </summary>
    [Collection("Engine")]
    public class JoinedTests : IDisposable
    {
        public JoinedTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void SoundEffectsPlayByNameAndQueuedWithVolumesFromPlayerPrefs()
        {
            // Set before the scene is built, and the mixer is read after one step. The expected
            // values equal 20·log10 of these volumes: 0.5 gives -6.02 and 0.1 gives -20.
            PlayerPrefs.SetFloat("VolumeSFX", 0.5f);
            PlayerPrefs.SetFloat("VolumeMusic", 0.1f);
            ClientHost.Program.BuildTitleScene(false);
            EngineLoop.Step();
            AudioMixer mixer = Resources.Load<AudioMixerGroup>("Audio/SFX").audioMixer;
            mixer.GetFloat("VolumeSFX", out float sfx);
            mixer.GetFloat("VolumeMusic", out float music);
            Assert.Equal((-6.02, -20.0), (Math.Round(sfx, 2), Math.Round(music, 2)));

            AudioManager audio = AudioManager.Instance;
            // Every clip is made one second long so pool sources free up at known times.
            audio.soundEffects.ForEach(s => s.clip.length = 1f);
            int Busy() => audio.poolInstances.Count(p => !p.IsAvailable);
            audio.PlaySoundByName("button click");
            Assert.Equal(1, Busy());
            for (int i = 0; i < 3; i++)
                audio.PlaySoundByNameQueue("hit", new Vector2(3, 4), 25f, 1.2f);
            Assert.Equal(2, Busy());
            EngineLoop.Step(0.06f);
            Assert.Equal(3, Busy());
            EngineLoop.Step(0.06f);
            Assert.Equal(4, Busy());
            // Queued plays carry the given position (with z 0) and the pitch 1.2.
            Assert.Contains(audio.poolInstances, p => !p.IsAvailable && p.audioSource.pitch == 1.2f && p.transform.position == new Vector3(3, 4, 0));
            for (int i = 0; i < 3; i++)
                EngineLoop.Step(0.5f);
            Assert.Equal(0, Busy());

            // A name not in the list queues nothing: the queue plays on.
            audio.PlaySoundByNameQueue("no such sound", new Vector2(3, 4));
            audio.PlaySoundByNameQueue("hit", new Vector2(3, 4));
            // Only the valid name plays, and it starts straight away because the queue was idle.
            Assert.Equal(1, Busy());
            PlayerPrefs.DeleteKey("VolumeSFX");
            PlayerPrefs.DeleteKey("VolumeMusic");
        }

        [Fact]
        public void AGhostsTeleportHidesMovesAndShowsItWithItsEffectsOnTheClient()
        {
            ClientHost.Program.BuildTitleScene(false);
            ClientHost.Program.BuildScene("Game");
            EngineLoop.Step();
            var ghost = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Client/NPC"), new Vector3(1, 1, 1), Quaternion.identity).GetComponent<Glade.Actors.Client.NetPlayer>();
            EngineLoop.Step();
            var teleport = Resources.Load<GhostTeleportItem>("Items/Teleport");
            // The appear clip is shortened to one second so the busy counts below fall at known
            // times.
            teleport.appearAudio.audioClip.length = 1f;
            SpriteRenderer sprite = ghost.model.GetChild(0).GetComponent<SpriteRenderer>();
            int Busy() => AudioManager.Instance.poolInstances.Count(p => !p.IsAvailable);

            // Timeline checked below: the sprite is hidden by 0.3 s. By 0.9 s the ghost has moved
            // to (5, 6), keeping its own z of 1. The sprite is visible again by 1.5 s, and one
            // pool source is busy at the start and at the end.
            Assert.True(teleport.OnAction(ghost, Vector2.zero, new Vector3(5, 6, 0)));
            Assert.Equal(1, Busy());
            EngineLoop.Step(0.3f);
            Assert.False(sprite.enabled);
            EngineLoop.Step(0.6f);
            Assert.Equal(new Vector3(5, 6, 1), ghost.transform.position);
            EngineLoop.Step(0.6f);
            Assert.True(sprite.enabled);
            Assert.Equal(1, Busy());

            // Then it casts its ice tornado over another actor: the zone grows over it and shrinks away, and goes,
            // with no exception (its hitbox is the server's).
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Client/NPC"), (Vector3)(ghost.Position + new Vector2(2, 0.75f)), Quaternion.identity);
            var errors = new System.IO.StringWriter();
            System.IO.TextWriter stderr = Console.Error;
            // Console.Error is swapped for a StringWriter so anything written during the cast can
            // be searched for "Exception". The finally restores it even when an assertion throws.
            Console.SetError(errors);
            try
            {
                Assert.True(Resources.Load<Glade.Items.ItemAsset>("Items/IceTornado").OnAction(ghost, Vector2.up, ghost.transform.position));
                EngineLoop.Step();
                Assert.NotNull(ClientPlayTests.Live<Glade.Projectiles.GrowingAOEBoxProjectile>().SingleOrDefault());
                Assert.True(EngineLoop.RunUntil(() => ClientPlayTests.Live<Glade.Projectiles.GrowingAOEBoxProjectile>().SingleOrDefault() == null, 30));
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.DoesNotContain("Exception", errors.ToString());

            // It dies with no local player: its poof plays, and it stays hidden as another state goes.
            AudioManager.Instance.soundEffects.ForEach(s => s.clip.length = 1f);
            int busy = Busy();
            ghost.AddState(Glade.Actors.Actor.State.Busy);
            ghost.AddState(Glade.Actors.Actor.State.Death);
            Assert.Equal(busy + 1, Busy());
            ghost.RemoveState(Glade.Actors.Actor.State.Busy);
            // The model stays inactive after Busy is removed, because Death remains.
            Assert.False(ghost.model.gameObject.activeSelf);
        }

        [Fact]
        public void ACameraFollowsItsTargetAcrossThePlaneAtItsOwnDepth()
        {
            Transform target = new GameObject("Target").transform;
            var camera = new GameObject("Camera");
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Glade.Cameras.FollowTransform>().SetTarget(target);
            target.position = new Vector3(3, 4, 0);

            // At speed 10 the 5 units take half a second.
            for (int i = 0; i < 40; i++)
                EngineLoop.Step();
            // The distance from (0, 0) to (3, 4) is 5, and 40 default steps are allowed. Only the
            // plane distance is compared; z must stay at the camera's -10.
            Assert.InRange(Vector2.Distance(camera.transform.position, target.position), 0f, 0.1f);
            Assert.Equal(-10f, camera.transform.position.z);
        }

        [Fact]
        public void TheScreenLogShowsTheLogsMessages()
        {
            // The Title scene is built again each time a player leaves a game: one on-screen log stays.
            for (int i = 0; i < 2; i++)
            {
                ClientHost.Program.BuildTitleScene(false);
                EngineLoop.Step();
            }
            // Both the Neo logger and Log feed the one screen log. Info lines appear as plain
            // text. Warnings are wrapped in an orange color tag with a [Log | Warn] prefix. Each
            // line ends in a newline.
            Neo.Logging.Logger.Info("listening");
            Log.Warn("slow frame");
            string shown = ScreenLog.Instance.GetComponentInChildren<Text>().text;
            Assert.Equal("[Info] listening\n<color=orange>[Log | Warn] slow frame</color>\n", shown);
        }
    }
}

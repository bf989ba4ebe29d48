using UnityEngine;

// Effect on a prefab (blast, blood, aura, gas...): plays the prefab's particle systems
// for a time and removes its own object when its owner asked for it.
public class ParticleController : MonoBehaviour {

    private ParticleSystem[] particle_systems;

    private bool play = false;          // the systems are emitting
    private float play_timer = 0;       // remaining play time, 0 = until Stop
    private float destroy_delay = 0;    // seconds from the end of play to destroy, 0 = the owner keeps (or removes) the object
    private float destroy_timer = -1;   // counting down to destroy when >= 0

    public bool isPlay {
        get { return play; }
    }

    // Play until Stop, never destroyed by itself
    public void Play() {
        Play(0, 0);
    }

    // play_time: seconds of play, then the systems stop; 0 = until Stop (a burst plays out by itself)
    // destroy_delay: the object is destroyed this long after the play ends; with play_time 0 it is a one shot
    // destroyed destroy_delay seconds after Play; 0 = never destroyed by itself
    public void Play(float play_time, float destroy_delay) {
        this.play_timer = play_time;
        this.destroy_delay = destroy_delay;
        this.destroy_timer = -1;

        play = true;
        foreach (ParticleSystem ps in Systems) {
            ps.Play();
        }

        if (play_time <= 0 && destroy_delay > 0) {
            destroy_timer = destroy_delay;
        }
    }

    // Play time left from now (Heal effect is refreshed on every heal tick)
    public void setPlayTime(float play_time) {
        this.play_timer = play_time;
        this.destroy_timer = -1;

        if (!play) {
            play = true;
            foreach (ParticleSystem ps in Systems) {
                ps.Play();
            }
        }
    }

    // Stop emitting only (the owner may play the effect again)
    public void Stop() {
        Stop(0);
    }

    // Stop emitting; destroy_delay > 0: the particles fade out and the object is destroyed after destroy_delay
    public void Stop(float destroy_delay) {
        if (destroy_delay > 0) {
            this.destroy_delay = destroy_delay;
            this.destroy_timer = -1;
        }
        EndPlay();
    }

    private void EndPlay() {
        play = false;
        play_timer = 0;
        foreach (ParticleSystem ps in Systems) {
            ps.Stop();
        }
        if (destroy_delay > 0 && destroy_timer < 0) {
            destroy_timer = destroy_delay;
        }
    }

    private ParticleSystem[] Systems {
        get {
            if (particle_systems == null) {
                particle_systems = GetComponentsInChildren<ParticleSystem>();
            }
            return particle_systems;
        }
    }

    void Update() {
        if (play && play_timer > 0) {
            play_timer -= Time.deltaTime;
            if (play_timer <= 0) {
                EndPlay();
            }
        }

        if (destroy_timer >= 0) {
            destroy_timer -= Time.deltaTime;
            if (destroy_timer < 0) {
                Destroy(gameObject);
            }
        }
    }
}

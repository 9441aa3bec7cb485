/*
 * Networked pen light whose owner moves it to the point under the cursor each frame. On start it
 * turns on the light, the light-shaft effect for the main camera and the dust particles.
 */
using Bounce.Singletons;
using UnityEngine;


public class FlashLight : Photon.PunBehaviour
{
    public int CreatorId;

    public Light _penLight;
    public ParticleSystem _dust;
    private LightShafts _shaftOfLight;

    // Start is called before the first frame update
    void Start()
    {

        CreatorId = photonView.ownerId;

        _shaftOfLight = _penLight.GetComponent<LightShafts>();
        _shaftOfLight.m_Cameras = new[] { CameraController.GetCamera() };

        _penLight.enabled = true;
        _shaftOfLight.enabled = true;
        _dust.Play();
        // Runs Update once so the owner's light starts at the cursor point rather than at its
        // spawn position.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (photonView.isMine)
        {
            BouncePhysics.HitInfo hitInfo;
            if (!CameraController.Raycast.GetRayPoint(out hitInfo))
            {
                // On a miss, the light stays where it was.
                return;
            }

            transform.position = hitInfo.point;
        }
    }

    void OnDestroy()
    {
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(photonView);
        }
    }
}

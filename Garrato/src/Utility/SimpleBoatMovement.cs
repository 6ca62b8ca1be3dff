/*
 * Bobs and rocks an object around the pose it had at Start, using sine waves of game time scaled
 * by per-axis amounts. A random phase picked in Start keeps several copies out of step.
 */
using System;
using Garrato.Avatar;
using Drawing;
using ImGuiNET;
using RG.ImGui;
using UnityEngine;

namespace Garrato.Utility
{
    public class SimpleBoatMovement : MonoBehaviour
    {
        [SerializeField] float movementSpeed;
        [SerializeField] Vector3 movementAmount;

        [SerializeField] float rotationSpeed;
        [SerializeField] Vector3 rotationAmount;

        Vector3 startingPosition;
        Vector3 startingRotation;

        float randomOffset = -1;

        private void Start()
        {
            startingPosition = transform.position;
            startingRotation = transform.rotation.eulerAngles;

            randomOffset = UnityEngine.Random.value * Mathf.PI * 2;
        }


        void Update()
        {
            // The offset is added before the multiplication by speed, so the phase shift is speed
            // times offset. With movementSpeed 1, one full bob takes 2π seconds and peaks at
            // startingPosition + movementAmount.
            transform.position = startingPosition +
                                 Mathf.Sin(movementSpeed * (randomOffset + Time.time)) * movementAmount;
            transform.rotation = Quaternion.Euler(startingRotation +
                                                  Mathf.Sin(rotationSpeed * (randomOffset + Time.time)) *
                                                  rotationAmount);
        }
    }
}

/*
 * Lays out the labels of a prize wheel and animates its spin so that it comes to rest on a chosen
 * slice. PopulateWheel must run first. It splits the circle into units by summing every slice's
 * SliceSize and places one text mesh per slice under TextLayer. SpinWheel then works out, from the
 * current rotation, the elapsed time at which braking must begin. Update accelerates the wheel
 * until that time, then decelerates it and turns WheelSprite each frame until the speed reaches
 * zero. The rotation is kept in radians within [0, 2π).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Engine;

public class SpinningWheel : MonoBehaviour
{
    public const float TwoPi = 6.28318548f;
    /// <summary>
    /// Speed is in radians per second, so the wheel gains 2.4 rad/s each second while spinning up.
    /// CalculateRotationOffset and CalculateWhenToStopSpinning repeat these three values as
    /// literals, so all copies must change together.
    /// </summary>
    private const float Acceleration = 2.4f;
    private const float Deceleration = 0.64f;
    private const float MaxSpeed = 4f;
    public tk2dSprite WheelSprite;
    public GameObject TextLayer;
    public float SymbolDistance;
    public tk2dFont WheelTextFont;
    public float FontScale;
    public float FontLineSpacing;
    public bool IsSideways;
    public bool StartsBetweenSlices;
    public int Direction;
    private List<SpinningWheelSlice> m_wheelSlices;
    private List<tk2dTextMesh> m_wheelText;
    /// <summary>
    /// Radians per unit of SliceSize, not per slice: sizes 1, 2 and 1 sum to 4 units, giving π/2
    /// each.
    /// </summary>
    private float m_wheelSliceRads;
    private bool m_isSpinning;
    private bool m_isSlowing;
    private float m_rotationInRadians;
    private float m_speed;
    private float m_elapsedTime;
    /// <summary>
    /// Elapsed seconds after which Update stops accelerating and starts braking.
    /// </summary>
    private float m_whenToStopSpinning;

    public void PopulateWheel(List<SpinningWheelSlice> wheelSlices, bool IsMultiplier = false)
    {
        this.m_wheelSlices = wheelSlices;
        this.m_wheelText = new List<tk2dTextMesh>();
        float num = 0f;
        foreach (SpinningWheelSlice current in wheelSlices)
            num = num + (float)current.SliceSize;

        this.m_wheelSliceRads = 6.28318548f / num;
        float num2 = this.m_wheelSliceRads / 2f;
        // Starts at -1, so after adding slice i's size it holds the index of that slice's last
        // unit.
        double num3 = -1.0;
        for (int i = 0; i < wheelSlices.Count; i++)
        {
            num3 += wheelSlices[i].SliceSize;
            GameObject gameObject = new GameObject();
            gameObject.layer = this.WheelSprite.gameObject.layer;
            gameObject.transform.position = Vector3.zero;
            gameObject.transform.rotation = Quaternion.identity;
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            gameObject.AddComponent<tk2dTextMesh>();
            tk2dTextMesh component = gameObject.GetComponent<tk2dTextMesh>();
            component.font = this.WheelTextFont.data;
            component.maxChars = 20;
            component.scale = new Vector3(this.FontScale, this.FontScale, this.FontScale);
            component.LineSpacing = this.FontLineSpacing;
            component.anchor = TextAnchor.UpperCenter;
            gameObject.transform.parent = this.TextLayer.transform;
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            this.m_wheelText.Add(component);
            float num4 = (float)wheelSlices[i].SliceSize;
            // This gives the angle of the slice's centre. For sizes 1, 2, 1 the second slice has
            // num3 = 2 and size 2, so its centre is 1.5 units, which is 1.5 × π/2.
            float num5 = ((float)num3 - (num4 - 1f) / 2f) * this.m_wheelSliceRads;
            if (this.StartsBetweenSlices)
            {
                // Shifts every label by half a unit so that labels sit between the slice
                // boundaries of the sprite.
                num5 += num2;
            }
            // Sin gives x and cos gives y, so the angle runs clockwise from straight up at radius
            // SymbolDistance.
            this.m_wheelText[i].transform.localPosition = new Vector3(this.SymbolDistance * Mathf.Sin(num5), this.SymbolDistance * Mathf.Cos(num5), -0.0001f);
            // Rotates by the negative angle, so each label's top points away from the hub.
            this.m_wheelText[i].transform.localRotation = Quaternion.AngleAxis(-num5 * 57.29578f, Vector3.forward);
            string text = wheelSlices[i].GetText();
            if (IsMultiplier)
            {
                text = "X" + text;
            }
            if (this.IsSideways)
            {
                // Stacks the characters one per line. The label text must not be empty here, or
                // text[0] throws.
                string text2 = string.Empty;
                text2 += text[0];
                for (int j = 1; j < text.Length; j++)
                {
                    text2 += "\n";
                    text2 += text[j];
                }
                this.m_wheelText[i].text = text2;
            }
            else
            {
                this.m_wheelText[i].text = text;
            }
            // TextColor holds four 0–255 numbers separated by colons (red, green, blue, alpha).
            // Parsing throws if there are fewer than four or if one is not a number.
            string[] array = wheelSlices[i].TextColor.Split(new char[]
            {
                ':'
            });
            float num6 = float.Parse(array[0], CultureInfo.InvariantCulture.NumberFormat);
            float num7 = float.Parse(array[1], CultureInfo.InvariantCulture.NumberFormat);
            float num8 = float.Parse(array[2], CultureInfo.InvariantCulture.NumberFormat);
            float num9 = float.Parse(array[3], CultureInfo.InvariantCulture.NumberFormat);
            this.m_wheelText[i].color = new Color(num6 / 255f, num7 / 255f, num8 / 255f, num9 / 255f);
        }
    }

    public void ResetWheel()
    {
        this.m_isSpinning = false;
        this.m_elapsedTime = 0f;
        this.m_speed = 0f;
        this.m_rotationInRadians = 0f;
        // With zero radians this sets the sprite back to no rotation.
        this.WheelSprite.transform.localRotation = Quaternion.AngleAxis(this.m_rotationInRadians * 57.29578f, Vector3.forward);
    }

    public int GetWheelTextCount()
    {
        // Throws if PopulateWheel has not run, because m_wheelText is still null.
        return this.m_wheelText.Count;
    }

    public tk2dTextMesh GetWheelTextMesh(int index)
    {
        return this.m_wheelText[index];
    }

    public bool IsWheelSpinning()
    {
        return this.m_isSpinning;
    }

    public void SpinWheel(int stopIndex)
    {
        // The stop time is derived from the current rotation, so calling this mid-spin or after a
        // reset changes where the wheel lands.
        this.m_whenToStopSpinning = this.CalculateWhenToStopSpinning(m_rotationInRadians, stopIndex, Direction);
        this.m_elapsedTime = 0f;
        this.m_isSpinning = true;
    }

    private float CalculateWhenToStopSpinning(float currentRotationInRadians, int endIndex, int direction)
    {
        double num = -1.0;
        for (int i = 0; i <= endIndex; i++)
        {
            num += this.m_wheelSlices[i].SliceSize;
        }
        float num2 = (float)this.m_wheelSlices[endIndex].SliceSize;
        float num3 = (float)num + num2 / 2f;
        float num4 = num3 * this.m_wheelSliceRads;
        // Target rotation for Direction 1. For a one-unit slice the added half unit cancels num2 /
        // 2, landing the slice centre at the top.
        float num5 = 6.28318548f - num4;
        if (!this.StartsBetweenSlices)
        {
            num5 += this.m_wheelSliceRads / 2f;
        }
        float num6 = Mathf.Abs(num5 + currentRotationInRadians);
        if (direction == -1)
        {
            // Direction -1 measures the forward distance from the current rotation instead,
            // normalized to a single turn.
            num3 = (float)num + 1f + num2 / 2f;
            num4 = num3 * this.m_wheelSliceRads;
            num5 = num4;
            if (!this.StartsBetweenSlices)
            {
                num5 += this.m_wheelSliceRads / 2f;
            }
            num6 = this.NormalizeRadians(num5 + (6.28318548f - currentRotationInRadians));
        }
        // Spinning up from 0 to 4 rad/s at 2.4 takes 5/3 s over 3.333 rad. Braking from 4 at 0.64
        // takes 6.25 s over 12.5 rad. Whole turns are added until the distance exceeds 15.833 rad.
        while (num6 - 3.3333333f - 12.5f <= 0f)
        {
            num6 += 6.28318548f;
        }
        // Distance left over is covered at top speed. A distance of 20 rad gives (20 − 15.833) / 4
        // + 1.667 ≈ 2.71 s before braking begins.
        float num7 = num6 - 3.33333325f - 12.5f;
        float num8 = num7 / 4f;
        return num8 + 1.66666663f;
    }

    private void Update()
    {
        if (!this.m_isSpinning)
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        this.m_elapsedTime += deltaTime;
        this.m_speed = this.CalculateRotationOffset(this.m_whenToStopSpinning, this.m_speed);
        // Positive Direction makes the angle decrease. Normalizing keeps it comparable with the
        // target used by CalculateWhenToStopSpinning.
        this.m_rotationInRadians = this.NormalizeRadians(this.m_rotationInRadians - this.m_speed * (float)this.Direction * deltaTime);
        this.WheelSprite.transform.localRotation = Quaternion.AngleAxis(this.m_rotationInRadians * 57.29578f, Vector3.forward);
        // Speed is clamped to exactly 0 while braking, so this ends the spin on the frame where
        // braking finishes.
        if (Mathf.Approximately(this.m_speed, 0f))
        {
            this.m_isSpinning = false;
        }
    }

    private float CalculateRotationOffset(float whenToStopSpinning, float speed)
    {
        // Compares against m_elapsedTime, which Update advances before calling this.
        bool flag = whenToStopSpinning - this.m_elapsedTime <= 0f;
        if (flag)
        {
            speed -= 0.64f * Time.deltaTime;
        }
        else
        {
            speed += 2.4f * Time.deltaTime;
        }
        // Clamps speed to [0, 4] rad/s, so braking never reverses the wheel and spin-up levels off
        // at top speed.
        if (speed < 0f)
        {
            speed = 0f;
        }
        else
        {
            if (speed > 4f)
            {
                speed = 4f;
            }
        }
        return speed;
    }

    /// <summary>
    /// Maps any angle into [0, 2π). For example, −1 becomes about 5.283, 7 becomes about 0.717, and
    /// 0 is unchanged.
    /// </summary>
    private float NormalizeRadians(float rads)
    {
        if (rads < 0f)
        {
            while (rads < 0f)
            {
                rads += 6.28318548f;
            }
        }
        else
        {
            if (rads > 0f)
            {
                while (rads >= 6.28318548f)
                {
                    rads -= 6.28318548f;
                }
            }
        }
        return rads;
    }
}

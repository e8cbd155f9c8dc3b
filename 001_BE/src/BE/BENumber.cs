using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BE
{
    /// <summary>
    /// A number shown on one or more Texts that runs smoothly from its current value to a new
    /// target (balance, win, jackpot), kept between a minimum and a maximum.
    /// </summary>
    public class BENumber
    {
        public enum IncType
        {
            /// <summary>Moves by a share of the remaining distance each second (delta = speed).</summary>
            VALUE,
        }

        string format;
        double min, max;
        double current, target;
        /// <summary>Share of the remaining distance covered per second: 10 is nearly instant, 0.001 crawls.</summary>
        float delta = 4f;
        List<Text> texts = new List<Text>();

        public BENumber(IncType incType, string format, double min, double max, double value)
        {
            this.format = format;
            this.min = min;
            this.max = max;
            current = target = Clamp(value);
        }

        double Clamp(double v)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        public void AddUIText(Text text)
        {
            if (text != null && !texts.Contains(text))
            {
                texts.Add(text);
                text.text = current.ToString(format);
            }
        }

        public void MaxSet(long value)
        {
            max = value;
            target = Clamp(target);
            current = Clamp(current);
        }

        public void SetDelta(float value)
        {
            delta = value;
        }

        public void ChangeTo(double value)
        {
            target = Clamp(value);
        }

        public bool InChange()
        {
            return current != target;
        }

        public double Current()
        {
            return current;
        }

        public double Target()
        {
            return target;
        }

        /// <summary>Called every frame: steps toward the target (at least 1 a frame) and refreshes the texts.</summary>
        public void Update()
        {
            if (current != target)
            {
                double diff = target - current;
                double step = System.Math.Abs(diff) * delta * Time.deltaTime;
                if (step < 1) step = 1;
                if (step >= System.Math.Abs(diff))
                {
                    current = target;
                }
                else
                {
                    current += diff > 0 ? step : -step;
                }
            }
            string shown = System.Math.Round(current).ToString(format);
            foreach (Text text in texts)
            {
                if (text != null) text.text = shown;
            }
        }
    }
}

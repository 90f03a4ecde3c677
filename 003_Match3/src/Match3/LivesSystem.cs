/*
 * Tracks the player's lives and the timer to the next free life in PlayerPrefs under "num_lives"
 * and "next_life_time", so both survive restarts. On start and on resume, CheckLives compares the
 * saved target time with the clock, grants the lives earned meanwhile and restarts the countdown
 * for the remainder. While the countdown runs, Update lowers it once per second, re-saves the
 * target and notifies listeners, then adds a life at zero. Callers add, remove or refill lives and
 * register callbacks through Subscribe, which also pushes the current state at once.
 */
using System;
using UnityEngine;

namespace Match3
{
    public class LivesSystem : MonoBehaviour
    {
        private DateTime oldDate;

        /// <summary>
        /// Time left on the running countdown; it is also sent to listeners.
        /// </summary>
        private TimeSpan timeSpan;

        private bool runningCountdown;

        /// <summary>
        /// Frame time gathered since the last one-second tick.
        /// </summary>
        private float accTime;

        public Action<TimeSpan, int> onCountdownUpdated;
        public Action<int> onCountdownFinished;

        private void Start()
        {
            CheckLives();
        }

        private void Update()
        {
            if (!runningCountdown)
                return;

            accTime += Time.deltaTime;

            if (accTime >= 1f) 
            {
                accTime = 0;

                timeSpan = timeSpan.Subtract(TimeSpan.FromSeconds(1));

                // Re-saving the absolute target each second means a restart resumes from now plus
                // the remaining time.
                SetTimeToNextLife((int)(timeSpan.TotalSeconds));

                int numLives = PlayerPrefs.GetInt("num_lives");

                onCountdownUpdated?.Invoke(timeSpan, numLives);

                // StopCountdown clears runningCountdown first, so AddLife sees no countdown
                // running and starts a fresh one if lives are still below max.
                if ((int)timeSpan.TotalSeconds <= 0)
                {
                    StopCountdown();
                    AddLife();
                }        
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                CheckLives();
            }
        }

        private void OnApplicationQuit()
        {
            // Quitting while a "GameScene" object exists costs a life.
            if (GameObject.Find("GameScene")!=null)
            {
                RemoveLife();
            }
        }

        private void CheckLives()
        {
            runningCountdown = false;
            int numLives = PlayerPrefs.GetInt("num_lives");
            int maxLives = PuzzleMatchManager.instance.gameConfig.maxLives;
            int secondsNextLife = PuzzleMatchManager.instance.gameConfig.timeToNextLife;
            
            // This only runs when lives are below max and a saved target exists; otherwise nothing
            // is restored and no countdown starts.
            if (numLives < maxLives && PlayerPrefs.HasKey("next_life_time"))
            {
                DateTime nextLifetime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("next_life_time")));

                TimeSpan diffTime;

                DateTime today = System.DateTime.Now;
                    
                if (nextLifetime > today)
                {
                    diffTime = nextLifetime - today;
                    
                    if (numLives < maxLives)
                    {
                        StartCountdown((int)diffTime.TotalSeconds);
                    }
                }
                else 
                {
                    diffTime = today - nextLifetime;

                    // One life was due at the target time, plus one per full interval since. With
                    // timeToNextLife 300 and a target 700 s in the past: 700/300+1 = 3 lives.
                    int addLives = (int)diffTime.TotalSeconds / secondsNextLife + 1;

                    numLives += addLives;
                    
                    if (numLives > maxLives)
                    {
                        numLives = maxLives;
                    }

                    PlayerPrefs.SetInt("num_lives", numLives);

                    if (numLives < maxLives)
                    {
                        // Time left in the current interval; for the 700 s example, 300 - 700%300
                        // = 200 s.
                        StartCountdown(secondsNextLife - (int)diffTime.TotalSeconds % secondsNextLife);
                    }

                    // Listeners get the updated count whether or not a new countdown began.
                    onCountdownFinished?.Invoke(numLives);
                }
            }    
        }

        public void AddLife()
        {
            int maxLives = PuzzleMatchManager.instance.gameConfig.maxLives;
            int numLives = PlayerPrefs.GetInt("num_lives");
            
            // Unlike RemoveLife, this count is not clamped. Reaching or passing maxLives stops the
            // countdown instead.
            numLives ++;

            PlayerPrefs.SetInt("num_lives", numLives);

            if (numLives < maxLives)
            {
                // A countdown already in progress is kept, so the pending life keeps its time.
                if(!runningCountdown)
                {
                    int secondsNextLife = PuzzleMatchManager.instance.gameConfig.timeToNextLife;

                    StartCountdown(secondsNextLife);
                }
            }
            else
            {
                StopCountdown();
            }
        }

        public void RemoveLife()
        {
            int maxLives = PuzzleMatchManager.instance.gameConfig.maxLives;
            int numLives = PlayerPrefs.GetInt("num_lives");
            
            numLives --;

            // The count never goes below zero.
            if (numLives < 0)
            {
                numLives = 0;
            }

            PlayerPrefs.SetInt("num_lives", numLives);

            if (numLives < maxLives)
            {
                if(!runningCountdown)
                {
                    int secondsNextLife = PuzzleMatchManager.instance.gameConfig.timeToNextLife;

                    StartCountdown(secondsNextLife);
                }
            }
        }

        public void RefillLives()
        {
            int maxLives = PuzzleMatchManager.instance.gameConfig.maxLives;
            int cost = PuzzleMatchManager.instance.gameConfig.livesRefillCost;
            // Lives go straight to max and the configured cost is spent. Stopping the countdown
            // then notifies listeners of the full count.
            PlayerPrefs.SetInt("num_lives", maxLives);

            PuzzleMatchManager.instance.coinsSystem.SpendCoins(cost);
            StopCountdown();
        }

        public void StartCountdown(int timeToNextLife)
        {
            // Saves the absolute target time so CheckLives can resume it after a restart.
            SetTimeToNextLife(timeToNextLife);

            timeSpan = TimeSpan.FromSeconds(timeToNextLife);

            runningCountdown = true;

            if (onCountdownUpdated != null)
            {
                int numLives = PlayerPrefs.GetInt("num_lives");

                onCountdownUpdated(timeSpan, numLives);
            }
        }

        public void StopCountdown()
        {
            runningCountdown = false;

            int numLives = PlayerPrefs.GetInt("num_lives");

            onCountdownFinished?.Invoke(numLives);
        }

        /// <summary>
        /// Invokes the whole delegate right away, not only the new callbacks, so every listener
        /// shows the current lives.
        /// </summary>
        public void Subscribe(Action<TimeSpan, int> updateCallback, Action<int> finishCallback)
        {
            onCountdownUpdated += updateCallback;
            onCountdownFinished += finishCallback;

            int maxLives = PuzzleMatchManager.instance.gameConfig.maxLives;
            int numLives = PlayerPrefs.GetInt("num_lives");

            if (numLives < maxLives)
            {
                onCountdownUpdated?.Invoke(timeSpan, numLives);
            }
            else
            {
                onCountdownFinished?.Invoke(numLives);
            }
        }

        public void Unsubscribe(Action<TimeSpan, int> updateCallback, Action<int> finishCallback)
        {
            if (onCountdownUpdated != null) onCountdownUpdated -= updateCallback;
            if (onCountdownFinished != null) onCountdownFinished -= finishCallback;
        }
        
        private void SetTimeToNextLife(int seconds)
        {
            DateTime nextLifetime = DateTime.Now.Add(TimeSpan.FromSeconds(seconds));
            // Stored as the DateTime.ToBinary value in string form. CheckLives reads it back with
            // DateTime.FromBinary.
            PlayerPrefs.SetString("next_life_time", nextLifetime.ToBinary().ToString());
        }
    }
}

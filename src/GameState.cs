/*
 * Holds shared game data: the live entity list, a list where newly created entities such as
 * particles are collected, the level, the phase, the score and the high score.
 */
using System.Collections.Generic;

namespace TentacleUprising
{
    public class GameState
    {
        protected List<Entity> m_entities = new List<Entity>();
        public List<Entity> Entities { get { return m_entities; } }

        protected List<Entity> m_newEntities = new List<Entity>();
        public List<Entity> NewEntities { get { return m_newEntities; } }

        protected Level m_level;
        public Level Level { get { return m_level; } set { m_level = value; } }

        protected GamePhase m_phase;
        public GamePhase Phase { get { return m_phase; } set { m_phase = value; } }

        protected int m_score;
        /// <summary>
        /// Raising Score past HighScore lifts HighScore with it; lowering Score leaves HighScore
        /// untouched.
        /// </summary>
        public int Score { get { return m_score; } set { m_score = value; if (m_score > HighScore) { HighScore = m_score; }} }

        protected int m_hiScore;
        public int HighScore { get { return m_hiScore; } set { m_hiScore = value; } }
    }
}

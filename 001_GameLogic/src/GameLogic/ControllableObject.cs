/*
 * Holds a first-in, first-out queue of commands and an optional controller that drives this
 * object. Each Update hands the object to the controller's Control. Control steers through the
 * abstract calls (SetSpeed, FacePosition, GoForward and so on) and reads orders through the
 * command accessors.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLogic
{
    public abstract class ControllableObject : MessageableObject
    {
        public class Command
        {
            public enum Type
            {
                SendTrucksTo,
                TruckMoveTo,
                MoveTo
            }
            public Type CommandType;
            public object Parameter;
        }

        protected Queue<Command> m_Commands = new Queue<Command>();
        protected Command m_commandCurrent;

        public abstract Vector3 GetDir();
        public abstract void SetSpeed(float fSpeed);
        public abstract void FacePosition(Vector3 vPos);
        public abstract void FaceDir(Vector3 vDir);
        public abstract void GoForward();
        public abstract void GoBackward();
        public abstract void GoRight();
        public abstract void GoLeft();

        public void EnqueueCommand(Command command)
        {
            m_Commands.Enqueue(command);
        }

        /// <summary>
        /// Dequeues lazily: a new command is taken only after the current one is cleared. A command
        /// therefore stays current across ticks until ClearCurrentCommand or ClearAllCommands.
        /// </summary>
        protected Command GetCurrentCommand()
        {
            if (m_commandCurrent == null && m_Commands.Count > 0)
            {
                m_commandCurrent = m_Commands.Dequeue();
            }
            return m_commandCurrent;
        }
        protected void ClearCurrentCommand()
        {
            m_commandCurrent = null;
        }
        /// <summary>
        /// Virtual so subclasses can ignore outside requests. ClearAllCommands stays available to
        /// the class's own code.
        /// </summary>
        public virtual void RequestClearCommands()
        {
            ClearAllCommands();
        }
        protected void ClearAllCommands()
        {
            m_commandCurrent = null;
            m_Commands.Clear();
        }

        private IController m_controller = null;

        public void SetController(IController controller)
        {
            m_controller = controller;
        }

        public virtual void ControlCamera(XNAEngine.XNACameras.XNACamera camera)
        {
        }

        public override void Update()
        {
            if (m_controller != null)
            {
                m_controller.Control(this);
            }
        }
    }
}

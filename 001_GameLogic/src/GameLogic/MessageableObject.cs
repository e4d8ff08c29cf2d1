/*
 * Base for objects that accept messages; the default handler ignores all of them.
 */
using System;

namespace GameLogic
{
    public abstract class MessageableObject : Object
    {
        public virtual void OnMessage(Message message, object obj)
        {

        }
    }
}

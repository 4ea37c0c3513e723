/*
 * Two immutable result records, each pairing an id with a measurement: a ping value or a speed
 * value. Both constructors reject a null id with ArgumentNullException and a negative measurement
 * with ArgumentOutOfRangeException, so zero is the smallest accepted value; for example a ping of
 * 0 is kept, while -1 throws.
 */
using System;

namespace QUALAREN
{
    public class TestPingResult
    {
        private readonly String _id;
        private readonly long _ping;

        public TestPingResult(String id, long ping)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            // The range check runs after the null check, so a null id with a negative ping reports
            // the id.
            if (ping < 0)
            {
                throw new ArgumentOutOfRangeException("ping");
            }

            _id = id;
            _ping = ping;
        }

        public String Id
        {
            get
            {
                return _id;
            }
        }
        public long Ping
        {
            get
            {
                return _ping;
            }
        }
    }

    public class TestSpeedResult
    {
        private readonly String _id;
        private readonly long _speed;

        public TestSpeedResult(String id, long speed)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (speed < 0)
            {
                throw new ArgumentOutOfRangeException("speed");
            }

            _id = id;
            _speed = speed;
        }

        public String Id
        {
            get
            {
                return _id;
            }
        }
        public long Speed
        {
            get
            {
                return _speed;
            }
        }
    }
}

# The start script that Python hands the interpreter with -c: starts the engine of the bundle with
# the arguments it is given and adds /aceserve/shutdown, which stops it. It holds no double quotes.
import sys
import threading

import engine


def shutdown(request):
    threading.Thread(target=engine.server.shutdown).start()
    return 'text/plain', 'stopping'


engine.routes['/aceserve/shutdown'] = shutdown
engine.main(sys.argv[1:])

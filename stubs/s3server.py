# Stand-in for the S3-compatible cloud storage: runs the moto server installed in this machine's Python.
# moto's one missing dependency, flask_cors, comes from Debian's python3-flask-cors; its folder is added at
# the END of sys.path so that the installed Flask stays first.
# Usage: python3 stubs/s3server.py -p 4566
import subprocess
import sys

for path in subprocess.run(["dpkg", "-L", "python3-flask-cors"], capture_output=True, text=True).stdout.split():
    if path.endswith("/flask_cors/__init__.py"):
        sys.path.append(path[:-len("/flask_cors/__init__.py")])

from moto.server import main

main()

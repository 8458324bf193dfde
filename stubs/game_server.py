#!/usr/bin/env python3
"""Stand-in for the game server: accepts TCP connections on 127.0.0.1:44406, prints each one and
closes it, so the launcher's status reads SERVIDOR ONLINE while it runs."""
import socket

with socket.create_server(("127.0.0.1", 44406)) as server:
    print("servidor de prueba en 127.0.0.1:44406", flush=True)
    while True:
        conexion, origen = server.accept()
        print("conexion desde %s:%d" % origen, flush=True)
        conexion.close()

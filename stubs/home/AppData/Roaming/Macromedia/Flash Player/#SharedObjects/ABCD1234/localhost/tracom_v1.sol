Stand-in for the save that the Flash Player writes for the local copy of the game.
tracom_v1 local save

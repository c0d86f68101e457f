// Stand-in for the game's server: a plain stand-in that lets the client run. One process on 127.0.0.1
// serves the bootloader, the media (bootstrap file, catalogue, blank placeholder images and sounds),
// the HTTP API (POST /api/<area>/<action>) and socket.io for the poker rooms; players are kept in memory.
// Settings: PORT (3010), MIN_VERSION_CODE (19), BLOCKED_LOGINS (comma-separated login ids, e.g. device ids,
// whose players are suspended).
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const querystring = require('querystring');

const PORT = Number(process.env.PORT || 3010);
const MIN_VERSION_CODE = Number(process.env.MIN_VERSION_CODE || 19);
const BLOCKED_LOGINS = (process.env.BLOCKED_LOGINS || '').split(',').filter(Boolean);

const catalogue = JSON.parse(fs.readFileSync(path.join(__dirname, 'catalogue.json'), 'utf8'));
const items = {};
const groups = {};
(function index(list) {
  for (const group of list) {
    groups[group.group_name] = group;
    for (const item of group.items) items[item.item_id] = item;
    index(group.sub_groups);
  }
})(catalogue.groups);

const blankPng = Buffer.from('iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=', 'base64');
const blankWav = (() => {
  const data = Buffer.alloc(800); // 0.1 s of silence, 8 kHz mono 8-bit
  const head = Buffer.alloc(44);
  head.write('RIFF', 0); head.writeUInt32LE(36 + data.length, 4); head.write('WAVEfmt ', 8);
  head.writeUInt32LE(16, 16); head.writeUInt16LE(1, 20); head.writeUInt16LE(1, 22);
  head.writeUInt32LE(8000, 24); head.writeUInt32LE(8000, 28); head.writeUInt16LE(1, 32); head.writeUInt16LE(8, 34);
  head.write('data', 36); head.writeUInt32LE(data.length, 40);
  return Buffer.concat([head, data]);
})();

const now = () => Math.floor(Date.now() / 1000);

// ---- players ----
const users = {};   // uid -> player
const logins = {};  // "<login type>:<login id>" -> uid
let lastUid = 1000;

function newUser(login) {
  const uid = 'u' + (++lastUid);
  const user = {
    uid, token: crypto.randomBytes(8).toString('hex'),
    stats: { c: 20000, l: 1, xp: 0, wc: 0, bw: 0 },
    info: { n: 'Player ' + lastUid, avh: '', av: '', pcd: String(1000000 + lastUid), _rfpcd: '', tj: now(), rtt: now(), tlgs: {} },
    achievements: [], offers: {}, settings: { stpn: '1' }, accounts: {},
  };
  users[uid] = user;
  link(user, login);
  return user;
}

function link(user, login) {
  logins[login] = user.uid;
  user.accounts[login] = { n: user.info.n, osn: 'Android', osv: '', tla: now(), uk: login };
}

// What other players see of a player.
const shared = (u) => ({ uid: u.uid, stats: u.stats, info: u.info, achievements: u.achievements });

// "<type>:<id>::<proof>::" -> "<type>:<id>"; the proof (a hash or a token) is not checked.
const loginOf = (key) => String(key || '').split('::')[0];

// ---- API ----
const api = {
  'items/get': () => ({ status: 's', data: catalogue }),

  'user/get': (p) => {
    const login = loginOf(p.UIDKey);
    let user = users[logins[login]];
    const created = !user;
    if (created) user = newUser(login);
    user.accounts[login].tla = now();
    if (BLOCKED_LOGINS.includes(login.split(':')[1])) user.info.blk = '1';
    return {
      status: 's', _newin: created ? 1 : 0, server_time: now(),
      _auth: { t: user.token, u: user.uid, u1: '' }, uid: user.uid,
      stats: user.stats, info: user.info, achievements: user.achievements,
      offers: user.offers, settings: user.settings, accounts: user.accounts,
    };
  },

  'user/check_sync': () => ({ status: 's' }),

  'user/get_shared': (p) => ({
    status: 's',
    _lsui: String(p.uids || '').split(',').filter((uid) => users[uid]).map((uid) => shared(users[uid])),
  }),

  'push/register': (p, user) => {
    user.push_id = p.id;
    return { status: 's' };
  },

  'accounts/update_info': (p, user) => {
    const data = JSON.parse(p.data || '{}');
    const account = user.accounts[data.uk];
    if (!account) return { status: 'f', err: 'nof' };
    account.e = data.e;
    account.n = decodeURIComponent(String(data.n || '').replace(/\+/g, ' '));
    account.osn = data.osn;
    return { status: 's', _lacct: user.accounts };
  },

  'edit_profile/update_name': (p, user) => {
    const name = String(p.n || '').trim();
    if (!name) return { status: 'f', err: 'invn' };
    if (name === user.info.n) return { status: 'f', err: 'ns' };
    if (Object.values(users).some((u) => u !== user && u.info.n === name)) return { status: 'f', err: 'usne' };
    user.info.n = name;
    return { status: 's', _lui: { n: name } };
  },

  'edit_profile/reset_avatar': (p, user) => {
    const value = String(p.v || '');
    let avh;
    if (value.startsWith('item:')) {
      if (!items[value.slice(5)]) return { status: 'f', err: 'inv' };
      avh = value;
    } else if (value.startsWith('fb:')) {
      if (!user.accounts[value]) return { status: 'f', err: 'inv' };
      avh = value;
    } else if (/^[^@\s]+@[^@\s]+$/.test(value)) {
      avh = crypto.createHash('md5').update(value.trim().toLowerCase()).digest('hex');
    } else {
      return { status: 'f', err: 'inv' };
    }
    user.info.avh = avh;
    user.info.av = avh === value ? '' : value;
    return { status: 's', _lui: { avh: user.info.avh, av: user.info.av } };
  },
};

// Endpoints answered before the caller has a token.
const unsigned = ['items/get', 'user/get'];

function callApi(endpoint, params) {
  const handler = api[endpoint];
  if (!handler) return { status: 'f', err: 'unknown' };
  let user = null;
  if (!unsigned.includes(endpoint)) {
    const [uid, token] = String(params._us || '').split(':');
    user = users[uid];
    if (!user || user.token !== token) return { status: 'f', err: 'auth' };
  }
  return handler(params, user);
}

// ---- media ----
function media(file) {
  if (file === 'standin/bootstrap.json') {
    return { json: {
      conf: { android: { min_version_code: MIN_VERSION_CODE, current_version: '0.0.' + MIN_VERSION_CODE } },
      master_files: [{ name: 'items_json', url: 'standin/items.json' }],
      packed_media: [],
    } };
  }
  if (file === 'standin/items.json') return { json: catalogue };
  if (/\.(wav|mp3|ogg)$/.test(file)) return { type: 'audio/wav', body: blankWav };
  return { type: 'image/png', body: blankPng };
}

function send(res, status, type, body) {
  res.writeHead(status, { 'Content-Type': type });
  res.end(body);
}

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  let body = '';
  req.on('data', (chunk) => { body += chunk; });
  req.on('end', () => {
    if (!url.pathname.startsWith('/api/')) console.log(req.method + ' ' + url.pathname);
    if (url.pathname === '/boot/bootloader.json') {
      return send(res, 200, 'application/json', JSON.stringify({ bootstrap_file: 'standin/bootstrap.json' }));
    }
    if (url.pathname.startsWith('/media/')) {
      const found = media(decodeURIComponent(url.pathname.slice(7)));
      return found.json ? send(res, 200, 'application/json', JSON.stringify(found.json)) : send(res, 200, found.type, found.body);
    }
    if (url.pathname.startsWith('/api/')) {
      const params = Object.assign({}, Object.fromEntries(url.searchParams), querystring.parse(body));
      let reply;
      try {
        reply = callApi(url.pathname.slice(5), params);
      } catch (e) {
        console.error(e);
        reply = { status: 'f', err: 'server' };
      }
      console.log(req.method + ' ' + url.pathname + (reply.status === 's' ? '' : ' -> ' + reply.status + ' ' + (reply.err || reply.error)));
      return send(res, 200, 'application/json', JSON.stringify(reply));
    }
    send(res, 404, 'text/plain', 'not found');
  });
});

server.listen(PORT, '127.0.0.1', () => console.log('listening on ' + PORT));
